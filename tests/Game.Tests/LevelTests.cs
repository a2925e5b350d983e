using System.IO;
using System.Threading;
using UnityEngine.Hosting;
using Xunit;

namespace Game.Tests
{
	/// <summary>The jobs of a level (L1-L12), each played through the host on the master package's puzzles.</summary>
	public class LevelTests
	{
		/// <summary>
		/// Plays into a level of the master package as a player does: the title's Play (or back to the map),
		/// the level's node and the level panel's Play, with the levels before it cleared and Random seeded;
		/// then waits out the level's objective sticker.
		/// </summary>
		internal static string ToLevel(Play game, int level, int seed = 1)
		{
			bool title = game.Session.Show().Contains("scene: TitleScene");
			if (title)
			{
				game.WaitFor("Play");
			}
			PuzzlePackage master = PuzzlePackageManager.GetPackageByName("MasterDK");
			for (int i = 1; i < level; i++)
			{
				if (SaveData.GetStars(master.GetLevelData(i)) == 0)
				{
					SaveData.SaveScore(master.GetLevelData(i), 1000);
					SaveData.SaveStars(master.GetLevelData(i), 3);
				}
			}
			if (title)
			{
				game.Do("click Play");
			}
			else
			{
				SingletonMonoBehaviour<SceneManager>.Instance.LoadLevel("Overworld");
				game.Do("wait 1");
			}
			game.WaitFor("map x:");
			game.Do("wait 1");
			Engine.Seed(seed);
			game.Do("click Level " + level, "click PlayLevel", "wait 1");
			game.WaitFor("board:");
			return game.Do("wait 4");
		}

		/// <summary>The grid lines of what show answers.</summary>
		internal static string Board(string shown)
		{
			return string.Join("\n", System.Array.FindAll(shown.Split('\n'), l => l.StartsWith("    ")));
		}

		/// <summary>Whether three tiles of a colour stand in a row or a column of the board that show answers.</summary>
		static bool MatchStands(string shown)
		{
			string[] rows = Board(shown).Split('\n');
			for (int r = 0; r < rows.Length; r++)
			{
				for (int c = 6; c < rows[r].Length; c += 4)
				{
					char tile = rows[r][c];
					if (Host.Board.Colours.IndexOf(tile) >= 0 && ((c + 8 < rows[r].Length && rows[r][c + 4] == tile && rows[r][c + 8] == tile)
						|| (r + 2 < rows.Length && rows[r + 1].Length > c && rows[r + 2].Length > c && rows[r + 1][c] == tile && rows[r + 2][c] == tile)))
					{
						return true;
					}
				}
			}
			return false;
		}

		[Fact]
		public void StartShowsTheObjectiveAndTheFirstMoveTakesALife()
		{
			using (Play game = new Play())
			{
				string shown = ToLevel(game, 3);
				Assert.Contains("StickerTitle: Scavenge!", shown);
				Assert.Contains("LevelTitle: LEVEL 3", shown);
				Assert.Contains("objective: gem A 0/6", shown);
				Assert.Contains("moves: 10", shown);
				Assert.Contains("music: puzzle_music", shown);
				Assert.Equal(5, SaveData.Lives);
				shown = game.Do("swipe 2 2 down", "wait 3");
				Assert.Contains("objective: gem A 3/6", shown);
				Assert.Equal(4, SaveData.Lives);
			}
		}

		[Fact]
		public void SwapsMatchFallAndCascadeOrSwapBack()
		{
			using (Play game = new Play())
			{
				string start = ToLevel(game, 2);
				string shown = game.Do("swipe 0 0 right", "wait 1");
				Assert.Equal(Board(start), Board(shown));
				shown = game.Do("swipe 2 2 down", "wait 2");
				Assert.Contains("score: 150  moves: 1", shown);
				Assert.Contains("    2 G   R   W   G", shown);
				Assert.Contains("    3 W   A   R   W", shown);
				game.Do("swipe 6 5 down");
				Assert.Contains("score: 900", game.WaitFor("combo: funky"));
			}
		}

		[Fact]
		public void AHintAfterAPauseAndAReshuffleWhenNoMoveIsLeft()
		{
			using (Play game = new Play())
			{
				string shown = ToLevel(game, 16);
				Assert.DoesNotContain("    0 A   F   G   R   W   A   F", shown);
				Assert.False(MatchStands(shown), Board(shown));
				Assert.DoesNotContain("hint:", shown);
				Thread.Sleep(3100);
				Assert.Contains("hint:", game.Do("wait 0.5"));
			}
		}

		[Fact]
		public void EachObjectiveCountsWhatItAsks()
		{
			string[][] levels =
			{
				new[] { "4", "swipe 2 2 down", "objective: slime 3/3" },
				new[] { "8", "swipe 2 2 down", "    4 R   W   La  F   G   A" },
				new[] { "9", "swipe 2 2 down", "zombie madness!" },
				new[] { "10", "swipe 2 2 down", "objective: rescue 1/2" },
				new[] { "11", "swipe 3 2 down", "objective: kill 1/3" },
				new[] { "13", "swipe 2 2 down", "objective: survive 2 turns to go" },
				new[] { "14", "swipe 4 2 down", "boss health: 3" },
				new[] { "16", "tap 0 0", "time: 28" },
			};
			foreach (string[] level in levels)
			{
				using (Play game = new Play())
				{
					ToLevel(game, int.Parse(level[0]));
					Assert.Contains(level[2], game.Do(level[1], "wait 2.5"));
				}
			}
		}

		[Fact]
		public void TheBoardsTurnZombiesSpawnAndBodyguardsShoot()
		{
			using (Play game = new Play())
			{
				Assert.Contains("    4 R   W   A   Z   G", ToLevel(game, 11));
				string shown = game.Do("swipe 3 2 down", "wait 3");
				Assert.Contains("objective: kill 1/3", shown);
				Assert.Contains("    4 R   W   A   Z", shown);
				// This match stays in the top rows, above the zombie's neighbours: the bodyguard in range shoots it.
				shown = game.Do("swipe 1 1 right", "wait 3");
				Assert.Contains("    3 F   A   F   A   R   F   G", shown);
				Assert.Contains("objective: kill 2/3", shown);
			}
		}

		[Fact]
		public void ZombiesWalkAndTheBossSummonsThem()
		{
			using (Play game = new Play())
			{
				Assert.Contains("    0 A   F   G   R   W   A   Z", ToLevel(game, 13));
				string shown = game.Do("swipe 2 2 down", "wait 3");
				Assert.Contains("    1 A   F   G   A   F   A   Z", shown);
				ToLevel(game, 14);
				game.Do("swipe 4 2 down", "wait 4");
				shown = game.Do("swipe 6 2 left", "wait 4");
				Assert.Contains("Z", Board(shown));
				Assert.Contains("boss health: 3", shown);
			}
		}

		[Fact]
		public void PowerUpsFromTheInventoryOrBought()
		{
			using (Play game = new Play(true))
			{
				game.WaitFor("Play");
				game.Do("click Cheats", "click Restock");
				string shown = ToLevel(game, 19);
				Assert.Contains("SniperShotCount: 6", shown);
				shown = game.Do("click SniperShot", "tap 4 4", "wait 2");
				Assert.Contains("SniperShotCount: 5", shown);
				Assert.Contains("score: 50  moves: 3", shown);
				shown = game.Do("click Bodyguard", "tap 3 3", "wait 2");
				Assert.Contains("BodyguardCount: 1", shown);
				Assert.Contains("    3 A   A   R   B", shown);
				shown = game.Do("click Grenade", "click UsePowerUp", "wait 1");
				Assert.Contains("GrenadeCount: 3", shown);
				Assert.Contains("@", Board(shown));
			}
			using (Play game = new Play())
			{
				ToLevel(game, 19);
				CurrencyManager.Instance.AwardCoins(5);
				Assert.Contains("popup: BuyPowerupsPopup", game.Do("click SniperShot"));
				string shown = game.Do("click BuyPowerUp", "click UsePowerUp", "tap 4 4", "wait 2");
				Assert.Contains("score: 50  moves: 3", shown);
				Assert.Equal(0, CurrencyManager.Instance.Balance);
			}
		}

		[Fact]
		public void AWinPlaysTheMadnessSavesTheStarsGivesTheLifeBackAndOpensTheNextNode()
		{
			using (Play game = new Play())
			{
				ToLevel(game, 4);
				game.Do("swipe 2 2 down", "wait 1.5");
				Assert.Equal(4, SaveData.Lives);
				game.WaitFor("zombie madness!");
				game.WaitFor("LEVEL COMPLETE!", 20);
				game.WaitFor("Star3: *");
				Assert.Equal(5, SaveData.Lives);
				Assert.Equal(3, SaveData.GetStars(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData));
				game.Do("click Continue", "wait 1");
				// Back on the map, the marker walks to the next node, which opens its panel.
				string map = game.WaitFor("map x:");
				Assert.Contains("4 cleared***, 5 available", map);
				Assert.Contains("marker: level 4 (moving)", map);
				map = game.WaitFor("popup: LevelPanel");
				Assert.Contains("marker: level 5", map);
				Assert.Contains("LevelTitle: LEVEL 5", map);
			}
			// A first three-star win from level 19 on brings its reward: this level's, a sniper shot.
			using (Play game = new Play())
			{
				ToLevel(game, 20);
				game.Do("swipe 2 2 down");
				game.WaitFor("LEVEL COMPLETE!", 20);
				Assert.Contains("SniperShotCount: 1", game.Do("wait 6"));
			}
		}

		[Fact]
		public void OutOfMovesContinuesWithCoins()
		{
			using (Play game = new Play())
			{
				ToLevel(game, 2);
				CurrencyManager.Instance.AwardCoins(50);
				string shown = game.Do("swipe 2 2 down", "wait 2", "swipe 6 5 down", "wait 5");
				Assert.Contains("YOU ARE OUT OF MOVES!", shown);
				Assert.Contains("BuyMovesCost: 15", shown);
				shown = game.Do("click BuyMoves", "wait 1");
				Assert.DoesNotContain("popup: PreResultsPanel", shown);
				Assert.Contains("moves: 5", shown);
				Assert.Equal(35, CurrencyManager.Instance.Balance);
			}
		}

		[Fact]
		public void OutOfTimeOrTooMuchFireContinuesFreeAfterAVideo()
		{
			// On a device whose decimal mark is a comma: the server's "0.5" still clears half the fire.
			using (Play game = new Play(culture: "de-DE"))
			{
				ToLevel(game, 16);
				string shown = game.Do("tap 0 0", "wait 31");
				Assert.Contains("YOU ARE OUT OF TIME!", shown);
				shown = game.Do("click FreeMoves", "wait 1");
				Assert.Contains("video ads played: 1", shown);
				Assert.Contains("time: 14", shown);
				ToLevel(game, 21);
				shown = game.Do("swipe 2 0 right", "wait 4");
				Assert.Contains("TOO MUCH FIRE!", shown);
				Assert.Contains("CLEAR 50% OF FIRE FOR FREE", shown);
				Assert.Contains("    0 ^   ^   A   ^", shown);
				shown = game.Do("click FreeMoves", "wait 3");
				Assert.DoesNotContain("popup: PreResultsPanel", shown);
				Assert.Equal(5, Board(shown).Split('^').Length - 1);
			}
		}

		[Fact]
		public void ALossShowsTheUnmetObjectiveAndRetries()
		{
			using (Play game = new Play())
			{
				ToLevel(game, 2);
				string shown = game.Do("swipe 2 2 down", "wait 2", "swipe 6 5 down", "wait 5", "click EndGame", "wait 1");
				Assert.Contains("LEVEL FAILED", shown);
				Assert.Contains("Unmet: 900/1500", shown);
				Assert.Equal(4, SaveData.Lives);
				game.Do("click Retry");
				shown = game.WaitFor("score: 0  moves: 2");
				Assert.DoesNotContain("LEVEL FAILED", shown);
				game.Do("wait 4", "click Menu", "click QuitLevel", "wait 1", "click QuitConfirm", "wait 1");
				SaveData.Lives = 0;
				Assert.Contains("LivesTitle: No More Lives", game.Do("click Retry"));
			}
		}

		[Fact]
		public void TheTutorialTellsItsStoryAndShowsTheMove()
		{
			using (Play game = new Play())
			{
				string shown = ToLevel(game, 1);
				Assert.Contains("Speech: The dead are walking!", shown);
				Assert.Contains("Speech: My horde will eat your supplies!", game.Do("click StoryNext"));
				shown = game.Do("click StoryNext");
				Assert.Contains("Speech: Swipe the supplies down", shown);
				Assert.Contains("    2 /// /// A v /// /// ///", shown);
				Assert.Contains("    3 A   A   R   /// /// ///", shown);
				Assert.Contains("moves: 10", game.Do("swipe 1 4 right", "wait 1"));
				shown = game.Do("swipe 2 2 down", "wait 3");
				Assert.Contains("moves: 9", shown);
				Assert.Contains("Speech: Well done!", shown);
				Assert.DoesNotContain("///", shown);
				Assert.DoesNotContain("Speech:", game.Do("click TutorialGuy"));
				// A power-up lesson: coins for the first sniper shot, which then clears the shown tile.
				Assert.Contains("SniperLesson: Tap the sniper shot!", ToLevel(game, 12));
				shown = game.Do("click SniperShot", "click BuyPowerUp", "click UsePowerUp");
				Assert.Contains("Speech: Tap the glowing tile", shown);
				Assert.Contains("    5 /// /// /// /// W ! /// ///", shown);
				Assert.Contains("score: 50", game.Do("tap 4 5", "wait 2"));
			}
		}

		[Fact]
		public void TheLevelMenuMutesShowsHelpAndQuits()
		{
			using (Play game = new Play())
			{
				ToLevel(game, 3);
				Assert.Contains("SoundOff: sound off", game.Do("click Menu", "click Sound"));
				Assert.Equal(1, SaveData.SoundMuted);
				Assert.Contains("popup: HelpPanel", game.Do("click Help"));
				// The back key opens the options only when no popup is open.
				Assert.DoesNotContain("popup: OptionsPanel", game.Do("key escape", "wait 1"));
				game.Do("click CloseHelp");
				Assert.Contains("popup: OptionsPanel", game.Do("key escape", "wait 1"));
				Assert.Contains("LEVEL FAILED", game.Do("click QuitConfirm", "wait 1"));
				Assert.DoesNotContain("popup: OptionsPanel", game.Do("key escape", "wait 1"));
			}
		}

		[Fact]
		public void ResultsShowTheFriendsShareAThreeStarScoreAndRateTheGame()
		{
			using (Play game = new Play())
			{
				game.WaitFor("Play");
				game.Do("click Facebook", "wait 2");
				ToLevel(game, 19);
				game.Do("swipe 2 2 down");
				game.WaitFor("LEVEL COMPLETE!", 20);
				Assert.Contains("Rank: 1", game.WaitFor("Name: Alex"));
				game.Do("click Share", "wait 1");
				Assert.Contains("I just scored", File.ReadAllText(Path.Combine(game.DataPath, "facebook-graph.json")));
				Assert.Contains("review asked", game.Do("click Rate"));
			}
		}
	}
}
