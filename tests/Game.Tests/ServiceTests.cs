using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Saved progress and the services under every screen (S1 to S6).</summary>
	public class ServiceTests
	{
		static PuzzlePackage Master { get { return PuzzlePackageManager.GetPackageByName("MasterDK"); } }

		[Fact]
		public void ProgressPowerUpsAndLivesComeBackOnTheNextRun()
		{
			string data = Play.NewDataPath();
			using (Play game = new Play(developmentBuild: true, dataPath: data))
			{
				game.WaitFor("Play");
				game.Do("click Cheats", "click UnlockLevels", "wait 1", "click Cheats", "click Restock");
				SaveData.TotalZombiesKilled = 7;
				SaveData.Lives = SaveData.Lives - 1;
			}
			using (Play game = new Play(dataPath: data))
			{
				game.WaitFor("Play");
				Assert.Equal(Master.PuzzleDataList.Length, SaveData.GetTotalStars(Master));
				Assert.Equal(1337, SaveData.GetScore(Master.GetLevelData(1)));
				Assert.Equal(6, SaveData.GetPowerUpInventory("pu_game_hammer"));
				Assert.Equal(SaveData.LIFE_MAXIMUM - 1, SaveData.Lives);
				Assert.Equal(7, SaveData.TotalZombiesKilled);
				Assert.InRange(SaveData.RegenCounter, 1, SaveData.LIFE_REGEN_SECONDS);
			}
			Play.Delete(data);
		}

		[Fact]
		public void LoginSendsLocalResultsAndBringsTheServersBack()
		{
			string first = Play.NewDataPath();
			using (Play game = new Play(developmentBuild: true, dataPath: first))
			{
				game.WaitFor("Play");
				game.Do("click Cheats", "click UnlockLevels", "wait 1", "click Facebook", "wait 1");
				Assert.Contains("\"score\":\"1337\"", game.ServerState());
			}
			// The same player on a new device: the server's results come back at login.
			string second = Play.NewDataPath();
			Directory.CreateDirectory(Path.Combine(second, "server"));
			File.Copy(Path.Combine(first, "server", "game-server.json"), Path.Combine(second, "server", "game-server.json"));
			using (Play game = new Play(dataPath: second))
			{
				game.WaitFor("Play");
				Assert.Equal(0, SaveData.GetTotalStars(Master));
				game.Do("click Facebook", "wait 1");
				Assert.Equal(1337, SaveData.GetScore(Master.GetLevelData(2)));
			}
			Play.Delete(first);
			Play.Delete(second);
		}

		[Fact]
		public void GameParametersComeFromTheServerAndAreRemembered()
		{
			string data = Play.NewDataPath();
			// A new player's first launch: the first popup already shows the server's values.
			using (Play game = new Play(dataPath: data))
			{
				game.ToMap();
				string shown = game.Do("click Store");
				Assert.Contains("PackCoins: 650", shown);
				Assert.Contains("PackBonus: BONUS / 30%", shown);
			}
			// The next launch, with the server out of reach, shows the values it remembered.
			using (Play game = new Play(dataPath: data, serverUrl: "http://127.0.0.1:1"))
			{
				game.ToMap();
				Assert.Contains("PackCoins: 650", game.Do("click Store"));
			}
			Play.Delete(data);
		}

		[Fact]
		public void SessionAndPlayLogsReachTheServerAndEventsTheAnalytics()
		{
			string data = Play.NewDataPath();
			// While the server can't be reached, plays are kept for a later upload: a board with a match, then one without.
			using (Play game = new Play(dataPath: data, serverUrl: "http://127.0.0.1:1"))
			{
				LevelTests.ToLevel(game, 3);
				game.Do("swipe 2 2 down", "wait 3", "click Menu", "click QuitLevel", "wait 1", "click QuitConfirm", "wait 1");
				LevelTests.ToLevel(game, 1);
				game.Do("click Menu", "click QuitLevel", "wait 1", "click QuitConfirm", "wait 1");
			}
			using (Play game = new Play(dataPath: data))
			{
				game.WaitFor("Play");
				Assert.Contains("com.flurry.android.FlurryAgent.logEvent(Title Screen - Game Launched)", AndroidJavaObject.StaticCalls);
				game.Do("click Facebook", "wait 1");
				// The session's end is noted every five seconds of the clock, and sent with the next upload.
				System.Threading.Thread.Sleep(5100);
				game.Do("wait 0.1");
			}
			// The next run logs in again by itself, and its upload carries the session before.
			using (Play game = new Play(dataPath: data))
			{
				game.Do("wait 1");
				Assert.Contains("\"session_log\":[{", game.ServerState());
				Assert.Contains("\"outcome\":\"quit\"", game.ServerState());
				// Only the board with the match logs combos.
				Assert.Single(Regex.Matches(game.ServerState(), "\"combos\":\\{\""));
			}
			Play.Delete(data);
		}

		[Fact]
		public void TheMapReportsStarsAndAchievementsToPlayGames()
		{
			using (Play game = new Play(developmentBuild: true))
			{
				game.WaitFor("Play");
				game.Do("click Cheats", "click UnlockLevels", "wait 1");
				game.ToMap();
				int stars = SaveData.GetTotalStars(Master);
				Assert.Equal(stars, PlayGameServices.GetScore("LEADERBOARD_ID_STARS"));
				Assert.Contains(PlayGameServices.getAllAchievementMetadata(), a => a.completedSteps == stars);
			}
		}

		/// <summary>A level won with three stars, up to its results' Continue; what show then answers.</summary>
		static string ThreeStarWinAndContinue(Play game)
		{
			LevelTests.ToLevel(game, 4);
			game.Do("swipe 2 2 down");
			game.WaitFor("LEVEL COMPLETE!", 20);
			game.WaitFor("Star3: *");
			return game.Do("click Continue", "wait 1");
		}

		[Fact]
		public void TheTenthThreeStarWinOfAVersionAsksForAReviewOnce()
		{
			string data = Play.NewDataPath();
			using (Play game = new Play(dataPath: data))
			{
				// Nine three-star wins of this version, counted in the saved data before.
				PlayerPrefs.SetInt("ThreeStarWinCount" + GameInfo.Version, 9);
				Assert.Contains("review asked", ThreeStarWinAndContinue(game));
			}
			using (Play game = new Play(dataPath: data))
			{
				Assert.DoesNotContain("review asked", ThreeStarWinAndContinue(game));
			}
			Play.Delete(data);
		}
	}
}
