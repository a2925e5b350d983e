using UnityEngine;
using UnityEngine.Hosting;
using static Host.Build;

namespace Host
{
	/// <summary>"TitleScene": the title panel, its settings, reset and help panels, and the cheats.</summary>
	public static class TitleScene
	{
		public static void Build()
		{
			GameObject popups, panel;
			GuiRoot(out popups, out panel);
			Scenes.Audio();
			// The game's parameters start with the title, and ask the server for its values.
			Go("GameParameters").AddComponent<GameParameters>();

			GameObject title = Go("TitlePanel", panel);
			TitlePanel titlePanel = title.AddComponent<TitlePanel>();
			titlePanel.playButton = Button("Play", title, title, "TransitionToMap");
			Button("Settings", title, title, "ToggleSettings");
			titlePanel.facebookButton = Button("Facebook", title, title, "FacebookConnect");
			titlePanel.downloadLabel = Label("DownloadLabel", title);

			// The settings: TitleSettingsMenu stays active and toggles its panel.
			GameObject menu = Go("SettingsMenu", panel);
			TitleSettingsMenu settings = menu.AddComponent<TitleSettingsMenu>();
			GameObject settingsPanel = Go("SettingsPanel", menu, false);
			settingsPanel.AddComponent<OverlayPopupPanel>();
			settings.settingsMenu = settingsPanel;
			titlePanel.settingsPanel = settingsPanel;
			Button("Help", settingsPanel, menu, "ToggleTutorial");
			settings.googlePlayView = Button("Achievements", settingsPanel, menu, "GameCenterClicked");
			Button("Notifications", settingsPanel, menu, "EnableNotifications");
			settings.notificationLabel = Label("NotificationLabel", settingsPanel);
			Button("ResetData", settingsPanel, menu, "ResetGameData");
			Button("CloseSettings", settingsPanel, menu, "ToggleSettings");

			GameObject reset = Go("ResetProgress", panel, false);
			reset.AddComponent<ResetProgress>();
			reset.AddComponent<OverlayPopupPanel>();
			settings.resetProgress = reset;
			Label("ResetMessage", reset, "Reset all game progress?");
			Button("ConfirmReset", reset, reset, "Reset");
			Button("CancelReset", reset, reset, "TogglePanel");

			settings.tutorialPanel = HelpPanel(panel);

			// The cheats of a development build: a button that opens a menu with UnlockLevels and Restock.
			titlePanel.cheatButtonPrefab = Engine.CreatePrefab("Cheats");
			titlePanel.cheatButtonPrefab.AddComponent<UIButtonMessage>().functionName = "ToggleSettings";
			GameObject cheatMenu = Engine.CreatePrefab("CheatMenu");
			TitleSettingsMenu cheats = cheatMenu.AddComponent<TitleSettingsMenu>();
			cheats.settingsMenu = Go("CheatPanel", cheatMenu, false);
			cheats.settingsMenu.AddComponent<OverlayPopupPanel>();
			Button("UnlockLevels", cheats.settingsMenu, cheatMenu, "UnlockLevels");
			Button("Restock", cheats.settingsMenu, cheatMenu, "Restock");
			Button("CloseCheats", cheats.settingsMenu, cheatMenu, "ToggleSettings");
			titlePanel.cheatMenuPrefab = cheatMenu;
		}

		/// <summary>The help pages (TutorialPanel), shared by the title, the map and the level.</summary>
		public static GameObject HelpPanel(GameObject parent)
		{
			GameObject help = Go("HelpPanel", parent, false);
			TutorialPanel tutorial = help.AddComponent<TutorialPanel>();
			help.AddComponent<OverlayPopupPanel>();
			string[] pages = { "Swap two tiles to match three or more.", "Meet the level's objective before the moves run out.", "Use power-ups when you are stuck." };
			tutorial.pages = new GameObject[pages.Length];
			for (int i = 0; i < pages.Length; i++)
			{
				tutorial.pages[i] = Go("Page " + (i + 1), help);
				Label("PageText", tutorial.pages[i], pages[i]);
			}
			Button("NextPage", help, help, "NextPage");
			Button("CloseHelp", help, help, "TogglePanel");
			return help;
		}
	}
}
