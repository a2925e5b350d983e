/*
 * Shows a background and spinner while the Facebook manager is in any state except idle or not
 * authorized. The spinner turns only while authorizing or syncing. A click logs an event and
 * starts a sync.
 */
using UnityEngine;

public class FacebookRefresher : MonoBehaviour {
	public GameObject background;
	public GameObject spinner;
	public TweenSpin tween;
	
	private void Update() {
		if (SingletonMonoBehaviour<FacebookManager>.Instance.State != FacebookManager.FacebookState.ReadyAndIdle
		&& SingletonMonoBehaviour<FacebookManager>.Instance.State != FacebookManager.FacebookState.NotAuthorized) {
			NGUITools.SetActive(background, true);
			NGUITools.SetActive(spinner, true);
			tween.enabled = SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.Authorizing || SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.Syncing;
			// A stopped spinner is set back to upright and its tween reset, so it never rests
			// partway through a turn.
			if (!tween.enabled) {
				spinner.transform.localRotation = Quaternion.identity;
				tween.Reset();
			}
		} else {
			NGUITools.SetActive(background, false);
			NGUITools.SetActive(spinner, false);
		}
	}
	
	private void OnClick(GameObject go) {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Map Screen - Facebook Refresh Clicked");
		SingletonMonoBehaviour<FacebookManager>.Instance.Sync();
	}
}
