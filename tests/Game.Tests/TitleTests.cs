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
		}

		[Fact]
		public void BackKeyAsksToQuitAndCancelStays()
		{
			using (Play game = new Play())
			{
				string shown = game.Do("key escape");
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
