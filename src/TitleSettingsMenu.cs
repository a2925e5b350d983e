/*
 * Runs the title-screen settings menu: panel toggles, a notification switch and its label, the
 * achievements view and progress reset. It also has two helpers that unlock levels or restock
 * powerups and then close the menu.
 */
using UnityEngine;

public class TitleSettingsMenu : MonoBehaviour{
	
	public GameObject settingsMenu;
	public GameObject tutorialPanel;
	public GameObject resetProgress;
	
	public UILabel notificationLabel;
	public GameObject gameCenterView;
	public GameObject googlePlayView;

	/// <summary>
	/// Hides the Game Center view and shows the Google Play view, for each one that is assigned.
	/// </summary>
	void Awake() {
		if (gameCenterView != null) {
			NGUITools.SetActive(this.gameCenterView, false);
		}
		if (googlePlayView != null) {
			NGUITools.SetActive(googlePlayView, true);
		}
	}
	
	private void Update() {
		if (this.notificationLabel) {
			this.notificationLabel.text = SingletonMonoBehaviour<NotificationManager>.Instance.NotificationsEnabled ? "NOTIFICATIONS: ON" : "NOTIFICATIONS: OFF";
		}
	}
	
	/// <summary>
	/// Opening is a plain activation, while closing is logged and goes through
	/// OverlayPopup.Dismiss.
	/// </summary>
	public void ToggleSettings() {
		if (!NGUITools.GetActive(this.settingsMenu)) {
			NGUITools.SetActive(this.settingsMenu, true);
		} else {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Settings - Settings Closed");
			OverlayPopup.Dismiss(this.settingsMenu);
		}
	}

	public void ToggleTutorial() {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Settings - Help Clicked");
		
		NGUITools.SetActive(this.tutorialPanel, !NGUITools.GetActive(this.tutorialPanel));
		
		// Each time the tutorial opens, it restarts at page 0.
		if (NGUITools.GetActive(this.tutorialPanel)) {
			this.tutorialPanel.GetComponent<TutorialPanel>().GotoPage(0);
		}
	}
	
	public void GameCenterClicked() {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Settings - GameCenter Clicked");
		
		PlayGameServices.showAchievements();
	}
	
	public void EnableNotifications() {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Settings - Notifications Toggled", new string[] { "Toggle = " + (!SingletonMonoBehaviour<NotificationManager>.Instance.NotificationsEnabled ? "Enabled" : "Disabled") });
		
		SingletonMonoBehaviour<NotificationManager>.Instance.NotificationsEnabled = !SingletonMonoBehaviour<NotificationManager>.Instance.NotificationsEnabled;
	}
	
	private void ResetGameData() {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Settings - Reset Progress Clicked");
		
		// Toggles the reset confirmation panel, then toggles the settings menu, which closes the
		// menu when it was open.
		NGUITools.SetActive(this.resetProgress, !NGUITools.GetActive(this.resetProgress));
		this.ToggleSettings();
	}
	
	public void UnlockLevels() {
		// Once the package list arrives asynchronously, unlocks 999 levels in each listed package
		// that can be found by name. It also unlocks MasterDK, looking it up directly, when the
		// list does not name it. The menu closes only inside this callback.
		SingletonMonoBehaviour<PuzzlePackageManager>.Instance.GetPackageList(delegate(string[] packageNames) {
			bool masterExists = false;

			foreach (var name in packageNames) {
				var package = PuzzlePackageManager.GetPackageByName(name);

				if (package != null) {
					SaveData.UnlockLevels(package, 999);
				}

				if (name == "MasterDK") {
					masterExists = true;
				}
			}

			if (!masterExists) {
				SaveData.UnlockLevels(PuzzlePackageManager.GetPackageByName("MasterDK"), 999);
			}

			this.ToggleSettings();
		});
	}
	
	public void Restock() {
		// Refills powerups through SaveData, then toggles the menu closed.
		SaveData.RestockPowerups();
		
		this.ToggleSettings();
	}
}
