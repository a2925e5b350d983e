using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Game.Tests
{
	public class TitleTests
	{
		[Fact]
		public void StartShowsPlayOnceThePackagesAreChecked()
		{
			using (Play game = new Play())
			{
				string shown = game.WaitFor("buttons: Play");
				Assert.DoesNotContain("LOADING", shown);
			}
			// A listing that is a network's sign-in page, not XML: the check ends all the same.
			using (FakeBucket bucket = new FakeBucket(path => (200, Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body>Sign in</body></html>"))))
			using (Play game = new Play(serverUrl: bucket.Url))
			{
				Engine.RunSeconds(2);
				Assert.Contains(Engine.Errors, e => e is XmlException);
				Engine.Errors.Clear();
				game.WaitFor("buttons: Play");
			}
		}

		[Fact]
		public void ANewerPackageOnTheServerIsDownloadedAndPlayedFrom()
		{
			using (Play game = new Play())
			{
				Assert.Contains("FINISHED!", game.WaitFor("FINISHED!", 1));
				game.WaitFor("Play");
				Assert.True(SingletonMonoBehaviour<SceneManager>.Instance.MasterPackage.isAssetBundle);
			}
			// A listing in two pages: the package on the second is found too.
			string files = Path.Combine(System.AppContext.BaseDirectory, "GameServer", "Data", "bucket", "1.0.3", "android");
			using (FakeBucket bucket = new FakeBucket(path => !path.StartsWith("/?") ? (200, File.ReadAllBytes(Path.Combine(files, Path.GetFileName(path))))
				: path.EndsWith("&marker=dragonkingdoms/1.0.3/android/EventDK.unity3d") ? FakeBucket.Listing(false, "MasterDK.unity3d") : FakeBucket.Listing(true, "EventDK.unity3d")))
			using (Play game = new Play(serverUrl: bucket.Url))
			{
				game.WaitFor("FINISHED!");
				Assert.True(SingletonMonoBehaviour<SceneManager>.Instance.MasterPackage.isAssetBundle);
			}
			// Downloads that fail: the game goes on with the packages it holds, and without the event.
			using (FakeBucket bucket = new FakeBucket(path => path.StartsWith("/?") ? FakeBucket.Listing(false, "EventDK.unity3d", "MasterDK.unity3d") : (500, new byte[0])))
			using (Play game = new Play(serverUrl: bucket.Url))
			{
				game.WaitFor("FINISHED!");
				Assert.DoesNotContain("event button", game.ToMap());
				Assert.False(SingletonMonoBehaviour<SceneManager>.Instance.MasterPackage.isAssetBundle);
			}
		}

		[Fact]
		public void PlayRunsTheTransitionIntoTheMap()
		{
			using (Play game = new Play())
			{
				game.WaitFor("Play");
				game.Do("click Play");
				Assert.True(SingletonMonoBehaviour<SceneManager>.Instance.IsLoadingLevel);
				game.WaitFor("scene: TransitionEndScene");
				game.WaitFor("scene: Overworld");
				game.Do("wait 1");
				Assert.False(SingletonMonoBehaviour<SceneManager>.Instance.IsLoadingLevel);
				Assert.Null(Object.FindObjectOfType<TitlePanel>());
				Assert.Null(Object.FindObjectOfType<TransitionScene>());
			}
		}

		[Fact]
		public void SettingsOpenAndCloseAndNotificationsAreRemembered()
		{
			string data = Play.NewDataPath();
			using (Play game = new Play(dataPath: data))
			{
				game.WaitFor("Play");
				Assert.Contains("NOTIFICATIONS: ON", game.Do("click Settings"));
				Assert.Contains("NOTIFICATIONS: OFF", game.Do("click Notifications"));
				Assert.DoesNotContain("Notifications", game.Do("click CloseSettings"));
			}
			using (Play game = new Play(dataPath: data))
			{
				Assert.Contains("NOTIFICATIONS: OFF", game.Do("click Settings"));
			}
			Play.Delete(data);
		}

		[Fact]
		public void HelpPagesTurnAndCloseAfterTheLast()
		{
			using (Play game = new Play())
			{
				Assert.Contains("Swap two tiles", game.Do("click Settings", "click Help"));
				Assert.Contains("Use power-ups", game.Do("click NextPage", "click NextPage"));
				Assert.DoesNotContain("NextPage", game.Do("click NextPage"));
			}
		}

		[Fact]
		public void AchievementsOpenThePlayGamesScreen()
		{
			using (Play game = new Play())
			{
				Assert.Contains("achievements shown", game.Do("click Settings", "click Achievements"));
			}
		}

		[Fact]
		public void ResetAfterConfirmationWipesProgressAndCancelKeepsIt()
		{
			string data = Play.NewDataPath();
			using (Play game = new Play(developmentBuild: true, dataPath: data))
			{
				game.WaitFor("Play");
				game.Do("click Cheats", "click UnlockLevels", "wait 1");
				PuzzlePackage master = PuzzlePackageManager.GetPackageByName("MasterDK");
				Assert.True(SaveData.GetTotalStars(master) > 0);
				game.Do("click Settings", "click ResetData", "click CancelReset");
				Assert.True(SaveData.GetTotalStars(master) > 0);
				game.Do("click Settings", "click ResetData", "click ConfirmReset");
				Assert.Equal(0, SaveData.GetTotalStars(master));
				Assert.Equal(SaveData.LIFE_MAXIMUM, SaveData.Lives);
			}
			// The reset lasts: the next run starts from nothing too.
			using (Play game = new Play(dataPath: data))
			{
				Assert.Contains("nodes: 1 available, 2 locked", game.ToMap());
				Assert.Equal(SaveData.LIFE_MAXIMUM, SaveData.Lives);
			}
			Play.Delete(data);
		}

		[Fact]
		public void CheatsOnlyInADevelopmentBuildAndRestockFillsPowerUps()
		{
			using (Play game = new Play())
			{
				Assert.DoesNotContain("Cheats", game.WaitFor("Play"));
			}
			using (Play game = new Play(developmentBuild: true))
			{
				game.WaitFor("Play");
				game.Do("click Cheats", "click Restock");
				Assert.Equal(6, SaveData.GetPowerUpInventory("pu_game_hammer"));
				Assert.DoesNotContain("Restock", game.Session.Show());
			}
		}

		[Fact]
		public void FacebookConnectLogsInAndTheButtonHides()
		{
			using (Play game = new Play())
			{
				Assert.Contains("Facebook", Play.Buttons(game.WaitFor("Play")));
				string shown = game.Do("click Facebook", "wait 1");
				Assert.True(FB.IsLoggedIn);
				Assert.DoesNotContain("Facebook", Play.Buttons(shown));
			}
		}

		[Fact]
		public void BackKeyAsksToQuitAndCancelStays()
		{
			using (Play game = new Play())
			{
				Assert.DoesNotContain("QUIT?", game.Do("click Settings", "key escape"));
				string shown = game.Do("click CloseSettings", "key escape");
				Assert.Contains("popup: GenericPopup", shown);
				Assert.Contains("QUIT?", shown);
				shown = game.Do("click Cancel");
				Assert.DoesNotContain("popup: GenericPopup", shown);
				Assert.False(Engine.QuitRequested);
				game.Do("key escape", "click Confirm");
				Assert.True(game.Session.Quit);
			}
		}
	}
}
