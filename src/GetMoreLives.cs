/*
 * Keeps a lives panel current every frame and handles its buttons. Update refreshes life
 * regeneration through SaveData. It shows the timer, the buy button and the coin balance only
 * below LIFE_MAXIMUM, and sets the title, price and bell icon. Ask Friends logs in to Facebook
 * first when not authorized. A coroutine then waits until the manager is ReadyAndIdle before
 * sending a life request with no listed recipients.
 */
using UnityEngine;
using System.Collections;

public class GetMoreLives : MonoBehaviour {	
	public GameObject[] timerObjects;
	public UILabel titleLabel;
	public UILabel timerLabel;
	
	public GameObject askFriendsButton;
	public GameObject getMoreLivesButton;
	public GameObject coinBalance;
	public UILabel coinLabel;
	
	public UISprite notificationToggleSprite;
	
	private void Update() {
		// UpdateLives runs first so that the lives count and RegenCounter read below are current
		// for this frame.
		SaveData.UpdateLives();
		
		foreach (var timerObject in this.timerObjects) {
			NGUITools.SetActive(timerObject, SaveData.Lives < SaveData.LIFE_MAXIMUM);
		}
		
		// RegenCounter is shown as minutes and seconds: 125 becomes "02:05".
		this.timerLabel.text = string.Format("{0:D2}:{1:D2}", (SaveData.RegenCounter / 60), (SaveData.RegenCounter % 60));
		
		// Uses <= so the Ask Friends button stays visible even at full lives, unlike the two
		// objects after it.
		NGUITools.SetActive(this.askFriendsButton, SaveData.Lives <= SaveData.LIFE_MAXIMUM);
		NGUITools.SetActive(this.getMoreLivesButton, SaveData.Lives < SaveData.LIFE_MAXIMUM);
		NGUITools.SetActive(this.coinBalance, SaveData.Lives < SaveData.LIFE_MAXIMUM);
		
		// Title examples: 0 gives "No More Lives", 1 gives "1 Life Left", and 3 below the maximum
		// gives "3 Lives Left".
		if (SaveData.Lives <= 0) {
			this.titleLabel.text = "No More Lives";
		} else if (SaveData.Lives >= SaveData.LIFE_MAXIMUM) {
			this.titleLabel.text = "Lives Full";
		} else if (SaveData.Lives == 1) {
			this.titleLabel.text = "1 Life Left";
		} else {
			this.titleLabel.text = SaveData.Lives.ToString() + " Lives Left";
		}
		
		this.coinLabel.text = SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.CostForExtraLives).ToString();
		
		this.notificationToggleSprite.spriteName = SingletonMonoBehaviour<NotificationManager>.Instance.NotificationsEnabled ? "icon_bell" : "icon_bell_off";
	}
	
	private void AskFriendsClicked(GameObject go) {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Lives Popup - Ask Friends Clicked", new string[] { "Lives = " + SaveData.Lives.ToString() });
		
		if (SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.NotAuthorized) {
			SingletonMonoBehaviour<FacebookManager>.Instance.Login(delegate() {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Lives Popup - Logged Into Facebook");
				StartCoroutine(this.SendLifeRequest());
			});
		} else {
			StartCoroutine(this.SendLifeRequest());
		}
	}
	
	/// <summary>
	/// Checks every 0.1 seconds, with no time limit, until the state becomes ReadyAndIdle. This
	/// covers the login started just before.
	/// </summary>
	private IEnumerator SendLifeRequest() {
		while (SingletonMonoBehaviour<FacebookManager>.Instance.State != FacebookManager.FacebookState.ReadyAndIdle) {
			yield return new WaitForSeconds(0.1f);
		}
		
		// Send a request for all friends
		SingletonMonoBehaviour<FacebookManager>.Instance.SendAppRequest(SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser.Name + " is asking you for a life.", null, "REQUESTING_LIFE", "Your friend needs help!");
	}
	
	/// <summary>
	/// Starts the purchase through CurrencyManager and closes the panel at once, without waiting
	/// for the result.
	/// </summary>
	private void GetMoreLivesClicked(GameObject go) {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Lives Popup - Buy More Lives Clicked");
		
		SingletonMonoBehaviour<CurrencyManager>.Instance.BuyExtraLives();
		OverlayPopup.Dismiss(this.gameObject);
	}
	
	private void NotificationClicked(GameObject go) {
		// Logs the state it is about to switch to, which is why the current value is negated
		// before the flip.
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Lives Popup - Notifications Toggled", new string[] { "Toggle = " + (!SingletonMonoBehaviour<NotificationManager>.Instance.NotificationsEnabled ? "Enabled" : "Disabled") });
		
		SingletonMonoBehaviour<NotificationManager>.Instance.NotificationsEnabled = !SingletonMonoBehaviour<NotificationManager>.Instance.NotificationsEnabled;
	}
	
	private void Dismiss(GameObject go) {
		OverlayPopup.Dismiss(this.gameObject);
	}
}
