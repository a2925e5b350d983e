using System;
using System.IO;
using System.Text.RegularExpressions;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The world map (M1 to M13).</summary>
	public class MapTests
	{
		static PuzzlePackage Master { get { return PuzzlePackageManager.GetPackageByName("MasterDK"); } }

		/// <summary>Levels 1 to last cleared with the given stars, as the level saves a win; then the map again.</summary>
		static string Cleared(Play game, int last, int stars, int score = 400)
		{
			for (int level = 1; level <= last; level++)
			{
				SaveData.SaveScore(Master.GetLevelData(level), score);
				SaveData.SaveStars(Master.GetLevelData(level), stars);
			}
			SingletonMonoBehaviour<SceneManager>.Instance.LoadLevel("Overworld");
			game.Do("wait 1");
			return game.WaitFor("map x:");
		}

		/// <summary>The requests the player sent through the Facebook stand-in.</summary>
		static string Sent(Play game)
		{
			string path = Path.Combine(game.DataPath, "facebook-graph.json");
			return File.Exists(path) ? System.Text.Json.JsonDocument.Parse(File.ReadAllText(path)).RootElement.GetProperty("sent").ToString() : "";
		}

		static int MapX(string shown)
		{
			return int.Parse(Regex.Match(shown, @"map x: (-?\d+)").Groups[1].Value);
		}

		[Fact]
		public void NodesShowTheirStateAndStarsAndTheMarkerStandsAtTheNextLevel()
		{
			using (Play game = new Play())
			{
				string shown = game.ToMap();
				Assert.Contains("nodes: 1 available, 2 locked, 3 locked", shown);
				Assert.Contains("marker: level 1\n", shown);
				// The unlock after a win is played in the level's tests (a won level, then Continue).
				shown = Cleared(game, 2, 1);
				Assert.Contains("nodes: 1 cleared*, 2 cleared*, 3 available, 4 locked", shown);
				Assert.Contains("marker: level 3\n", shown);
			}
		}

		[Fact]
		public void DraggingScrollsTheMapWhichBouncesBackPastItsEdges()
		{
			using (Play game = new Play())
			{
				game.ToMap();
				int x = MapX(game.Do("drag -300", "wait 2"));
				Assert.InRange(x, -400, -300);
				Assert.Equal(0, MapX(game.Do("drag 500", "wait 2")));
				// Past the last page of nodes it comes back to it; a drag stops half a page past the edge.
				Assert.Equal(-(MapPages.MasterPages - 3) * MapPage.MAP_WIDTH, MapX(game.Do("drag -1000", "drag -1000", "wait 3")));
				Assert.InRange(MapX(game.Do("drag -2000")), -(MapPages.MasterPages - 3) * MapPage.MAP_WIDTH - 400, -(MapPages.MasterPages - 3) * MapPage.MAP_WIDTH);
			}
		}

		[Fact]
		public void ANodeOpensTheLevelPanelAndPlayWantsALife()
		{
			using (Play game = new Play())
			{
				game.ToMap();
				Assert.DoesNotContain("popup: LevelPanel", game.Do("click Level 2"));
				string shown = game.Do("click Level 1", "key escape", "wait 2");
				Assert.Contains("scene: Overworld", shown);
				Assert.Contains("LevelTitle: LEVEL 1", shown);
				Assert.Contains("TargetScore: " + Master.GetLevelData(1).StarGoals[0], shown);
				Assert.DoesNotContain("PowerUpsTitle", shown);
				SaveData.Lives = 0;
				shown = game.Do("click PlayLevel", "wait 1");
				Assert.DoesNotContain("popup: LevelPanel", shown);
				Assert.Contains("popup: GetMoreLives", shown);
				Assert.Contains("LivesTitle: No More Lives", game.Do("key escape", "wait 2"));
				SaveData.Lives = 5;
				game.Do("click CloseLives", "click Level 1", "click PlayLevel", "wait 2");
				game.WaitFor("board:");
				Assert.Equal(1, SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level);
			}
		}

		[Fact]
		public void TheLevelPanelAimsAtTheNextStarGoalAndShowsPowerUpsByLevel()
		{
			using (Play game = new Play())
			{
				game.ToMap();
				Cleared(game, PowerUps.LEVEL_REQ_HAMMER, 1);
				string shown = game.Do("click Level " + PowerUps.LEVEL_REQ_HAMMER);
				Assert.Contains("TargetScore: " + Master.GetLevelData(PowerUps.LEVEL_REQ_HAMMER).StarGoals[1], shown);
				Assert.Contains("SniperCount", shown);
				Assert.DoesNotContain("GrenadeCount", shown);
				SaveData.SaveStars(Master.GetLevelData(PowerUps.LEVEL_REQ_HAMMER), 3);
				Assert.Contains("TargetScore: 400", game.Do("click CloseLevel", "click Level " + PowerUps.LEVEL_REQ_HAMMER));
			}
		}

		[Fact]
		public void TheGateTakesCoinsAndTooFewOpenTheStore()
		{
			using (Play game = new Play())
			{
				game.ToMap();
				string shown = Cleared(game, Packages.MasterGateLevel - 1, 1);
				Assert.Contains(", " + Packages.MasterGateLevel + " gated,", shown);
				shown = game.Do("click Level " + Packages.MasterGateLevel);
				Assert.Contains("GateStars: " + (Packages.MasterGateLevel - 1) + "/" + Packages.MasterGateStars, shown);
				shown = game.Do("click UnlockGate");
				Assert.Contains("popup: BuyCoinsPopup", shown);
				Assert.Contains(", " + Packages.MasterGateLevel + " gated,", shown);
				CurrencyManager.Instance.AwardCoins(100);
				int cost = GameParameters.Instance.GetIntValue(GameParameters.Key.CostForLevelGate);
				shown = game.Do("click CloseStore", "click UnlockGate");
				Assert.DoesNotContain("popup: LevelGate", shown);
				Assert.Contains(", " + Packages.MasterGateLevel + " available,", shown);
				Assert.Contains("Coins: " + (100 - cost), shown);
			}
		}

		[Fact]
		public void ThreeFriendsGiftsOpenTheGateAndAskingSendsARequest()
		{
			using (Play game = new Play())
			{
				game.ToMap();
				Cleared(game, Packages.MasterGateLevel - 1, 1);
				// Not connected: the gifts are not read; asking connects first, then asks every friend.
				game.Do("click Level " + Packages.MasterGateLevel, "click AskGateHelp", "wait 2", "click CloseRequests");
				Assert.Contains("REQUESTING_GATE", Sent(game));
				string shown = game.Do("click CloseGate", "click Level " + Packages.MasterGateLevel, "wait 1");
				Assert.DoesNotContain("popup: LevelGate", shown);
				Assert.Contains(", " + Packages.MasterGateLevel + " available,", shown);
				Assert.DoesNotContain(SingletonMonoBehaviour<FacebookManager>.Instance.AppRequests, r => r.Data == "RECEIVED_GATE");
			}
		}

		[Fact]
		public void GiftsFromOneFriendCountOnceAtTheGate()
		{
			string data = Play.NewDataPath();
			Directory.CreateDirectory(data);
			string graph = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Facebook", "graph.json"));
			File.WriteAllText(Path.Combine(data, "facebook-graph.json"), graph.Replace("\"from\": \"100000000000005\", \"message\": \"Casey Brown helped you!\"", "\"from\": \"100000000000002\", \"message\": \"Alex Morgan helped you!\""));
			using (Play game = new Play(dataPath: data))
			{
				game.ToMap();
				Cleared(game, Packages.MasterGateLevel - 1, 1);
				string shown = game.Do("click Avatar", "wait 2", "click CloseRequests", "click Level " + Packages.MasterGateLevel, "wait 1");
				Assert.Contains("popup: LevelGate", shown);
				Assert.Contains("gate helpers: 2", shown);
			}
			Play.Delete(data);
		}

		[Fact]
		public void TheEndNodeSaysToBeContinued()
		{
			using (Play game = new Play(developmentBuild: true))
			{
				game.WaitFor("Play");
				game.Do("click Cheats", "click UnlockLevels", "wait 1");
				string shown = game.ToMap();
				Assert.Contains("end available", shown);
				Assert.Contains("marker: end", shown);
				shown = game.Do("click End");
				Assert.Contains("popup: To Be Continued", shown);
				Assert.DoesNotContain("popup: To Be Continued", game.Do("click CloseContinued"));
			}
		}

		[Fact]
		public void LivesCountDownAndGetMoreLivesRefillsWithCoins()
		{
			// On a device whose dates read day first.
			using (Play game = new Play(culture: "de-DE"))
			{
				game.WaitFor("Play");
				SaveData.Lives = 3;
				// Entering the map schedules the notification of full lives, due in two regenerations.
				Match due = Regex.Match(game.ToMap(), @"notification scheduled: Your lives are full! at (.*)\n");
				Assert.InRange(DateTime.Parse(due.Groups[1].Value) - DateTime.Now, TimeSpan.FromSeconds(2 * SaveData.LIFE_REGEN_SECONDS - 15), TimeSpan.FromSeconds(2 * SaveData.LIFE_REGEN_SECONDS));
				// The counter looks once a second and shows the change a quarter second later.
				string shown = game.Do("wait 1.5", "click LifeCounter");
				Assert.Contains("label Lives: 3", shown);
				Assert.Matches(@"LifeTimer: 19:5\d", shown);
				Assert.Contains("LivesTitle: 3 Lives Left", shown);
				Assert.Contains("notifications: on", shown);
				shown = game.Do("click Notifications", "wait 0.1");
				Assert.Contains("notifications: off", shown);
				Assert.DoesNotContain("notification scheduled", shown);
				Assert.False(SingletonMonoBehaviour<NotificationManager>.Instance.NotificationsEnabled);
				Assert.Contains("popup: BuyCoinsPopup", game.Do("click RefillLives"));
				CurrencyManager.Instance.AwardCoins(100);
				shown = game.Do("click CloseStore", "click LifeCounter", "click RefillLives", "wait 1.1");
				Assert.DoesNotContain("popup: GetMoreLives", shown);
				Assert.Contains("label Lives: 5", shown);
				Assert.Contains("LifeTimer: FULL", shown);
				Assert.Contains("Coins: " + (100 - GameParameters.Instance.GetIntValue(GameParameters.Key.CostForExtraLives)), shown);
				game.Do("click LifeCounter", "click AskForLives", "wait 2");
				Assert.Contains("REQUESTING_LIFE", Sent(game));
			}
		}

		[Fact]
		public void TheStoreListsThePacksAndAPurchaseComesBackUnpaid()
		{
			using (Play game = new Play())
			{
				game.ToMap();
				string shown = game.Do("click Store");
				Assert.Contains("popup: BuyCoinsPopup", shown);
				Assert.Equal(4, Regex.Matches(shown, "PackBonus: BONUS / ").Count);
				Assert.Contains("PackPrice: $0.99", shown);
				Assert.Contains("PackPrice: $19.99", shown);
				shown = game.Do("click Pack4", "wait 1");
				Assert.Contains("com.flurry.android.FlurryAgent.logEvent(Buy Coins Popup - Purchase Cancelled", string.Join("\n", AndroidJavaObject.StaticCalls));
				Assert.Contains("popup: BuyCoinsPopup", shown);
				Assert.DoesNotContain("LOADING", shown);
				Assert.Contains("label Coins: 0", shown);
				Assert.DoesNotContain("popup: BuyCoinsPopup", game.Do("click CloseStore"));
				Assert.Contains("popup: BuyCoinsPopup", game.Do("click CoinBalance"));
			}
		}

		[Fact]
		public void PowerUpsAreBoughtWithCoinsFromTheLevelPanel()
		{
			using (Play game = new Play())
			{
				game.ToMap();
				Cleared(game, PowerUps.LEVEL_REQ_REINFORCE - 1, 1);
				string shown = game.Do("click Level " + PowerUps.LEVEL_REQ_REINFORCE, "click BuyGrenade");
				Assert.Contains("PowerUpTitle: " + M3GameData.Main.powerupGrenadeTitle.ToUpper(), shown);
				Assert.Contains("PowerUpCount: x0", shown);
				Assert.Contains("popup: BuyCoinsPopup", game.Do("click BuyPowerUp"));
				CurrencyManager.Instance.AwardCoins(100);
				shown = game.Do("click CloseStore", "click BuyPowerUp");
				Assert.Contains("PowerUpCount: x1", shown);
				Assert.Contains("GrenadeCount: 1", shown);
				Assert.Contains("Coins: " + (100 - PowerUps.CostForPowerup(PowerUps.Type.GameGrenade)), shown);
			}
		}

		[Fact]
		public void TheMenuMutesRemembersHelpsAndExits()
		{
			string data = Play.NewDataPath();
			using (Play game = new Play(dataPath: data))
			{
				game.ToMap();
				string shown = game.Do("click Menu", "click Sound", "click Music");
				Assert.Contains("SoundOff: sound off", shown);
				Assert.Contains("MusicOff: music off", shown);
				Assert.Contains("PageText: ", game.Do("click Help", "key escape", "wait 2"));
			}
			using (Play game = new Play(dataPath: data))
			{
				game.ToMap();
				string shown = game.Do("click Menu");
				Assert.Contains("SoundOff: sound off", shown);
				Assert.Contains("MusicOff: music off", shown);
				Assert.DoesNotContain("SoundOff", game.Do("click Sound"));
				game.Do("click Exit", "wait 2");
				game.WaitFor("buttons: Play");
			}
			Play.Delete(data);
		}

		[Fact]
		public void FacebookOnTheMapAvatarBadgeRefreshAndInbox()
		{
			using (Play game = new Play())
			{
				game.ToMap();
				SaveData.Lives = 3;
				string shown = game.Do("click Avatar", "wait 2");
				Assert.Contains("avatar: Facebook picture", shown);
				Assert.Contains("RequestCount: 3", shown);
				Assert.Contains("popup: FacebookRequestsPopup", shown);
				Assert.Contains("RequestMessage: Alex Morgan sent you a life!\nlabel ReplyText: Accept", shown);
				game.Do("click Reply#1", "wait 0.5", "click Reply#1", "wait 0.5", "click Reply#1", "wait 0.5");
				Assert.Equal(4, SaveData.Lives);
				Assert.Contains("\"to\":[\"100000000000003\"],\"message\":\"Sam Taylor sent you a life!\",\"data\":\"RECEIVED_LIFE\"", Sent(game));
				Assert.Contains("\"to\":[\"100000000000004\"],\"message\":\"Sam Taylor helped you!\",\"data\":\"RECEIVED_GATE\"", Sent(game));
				// Refreshed, only the gate gifts are left, which the badge doesn't count.
				shown = game.Do("click CloseRequests", "click Refresh", "wait 1");
				Assert.DoesNotContain("RequestCount", shown);
				shown = game.Do("click Requests");
				Assert.Contains("popup: FacebookRequestsPopup", shown);
				Assert.DoesNotContain("RequestMessage", shown);
			}
		}

		[Fact]
		public void TheLeaderboardShowsFriendsAndAGiftGoesOnceADay()
		{
			using (Play game = new Play())
			{
				game.ToMap();
				Cleared(game, 1, 2, 3500);
				string shown = game.Do("click Avatar", "wait 2", "click CloseRequests", "click Level 1", "wait 2");
				Assert.Contains("label Name: Alex\nlabel Score: 4200", shown);
				Assert.Contains("banner ad: Top", shown);
				// The next target is the friend just ahead of the player.
				Assert.Contains("FriendScore: 4200", shown);
				Assert.Contains("gift to Alex: ready", shown);
				shown = game.Do("click Gift#1", "click CloseLevel", "wait 1", "click Level 1", "wait 2");
				Assert.Contains("gift to Alex: sent", shown);
				Assert.Contains("gift to Jamie: ready", shown);
				Assert.Contains("\"to\":[\"100000000000002\"],\"message\":\"Sam Taylor sent you a life!\"", Sent(game));
			}
		}

		[Fact]
		public void TheEventButtonSwitchesPackages()
		{
			using (Play game = new Play())
			{
				string shown = game.ToMap();
				Assert.Contains("event button: Art/EventDK_icon", shown);
				shown = game.Do("click EventButton", "wait 3");
				Assert.Contains("nodes: 1 available, 2 locked, 3 locked, 4 locked, end locked", shown);
				Assert.Contains("event button: Art/MasterDK_icon", shown);
				Assert.Contains("PowerUpsTitle", game.Do("click Level 1"));
				shown = game.Do("click CloseLevel", "click EventButton", "wait 3");
				Assert.Contains("nodes: 1 available, 2 locked", shown);
				Assert.Contains("21 locked, end locked", shown);
			}
		}

		[Fact]
		public void TheBannerShowsAndTheInterstitialWaitsForTheThirdLaunch()
		{
			string data = Play.NewDataPath();
			for (int launch = 1; launch <= 3; launch++)
			{
				using (Play game = new Play(dataPath: data))
				{
					string shown = game.ToMap();
					Assert.Contains("banner ad: Bottom", shown);
					Assert.Equal(launch == 3, shown.Contains("interstitial ads shown: 1"));
					if (launch == 3)
					{
						// Not twice within three minutes; the level hides the banner.
						game.Do("click Menu", "click Exit", "wait 2", "click Play");
						shown = game.WaitFor("map x:");
						Assert.Contains("interstitial ads shown: 1", shown);
						Assert.DoesNotContain("banner ad", game.Do("click Level 1", "click PlayLevel", "wait 2"));
					}
				}
			}
			Play.Delete(data);
		}
	}
}
