/*
 * Badge that counts pending Facebook app requests of three kinds and shows the count. It requests
 * a sync on Awake. Each frame it hides all its children while the manager is not idle or the count
 * is zero. A click logs the displayed count and opens the requests popup.
 */
using UnityEngine;

public class FacebookDisplay : MonoBehaviour {
	public PopupMenu popupMenu;
	public UILabel quantityLabel;
	
	private void Awake() {
		SingletonMonoBehaviour<FacebookManager>.Instance.Sync();
	}
	
	private void Update() {
		if (SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.ReadyAndIdle) {
			int quantity = GetAppRequestCount("RECEIVED_LIFE", "REQUESTING_LIFE", "REQUESTING_GATE");
			quantityLabel.text = quantity.ToString();
			foreach (Transform t in transform) {
				NGUITools.SetActive(t.gameObject, (quantity>0));
			}
		} else {
			foreach (Transform t in transform) {
				NGUITools.SetActive(t.gameObject, false);
			}
		}
	}

	/// <summary>
	/// Loops over each type and counts every request whose Data matches it; e.g. two life requests
	/// and one gate request give 3.
	/// </summary>
	private int GetAppRequestCount(params string[] requestTypes) {
		int count = 0;
		foreach (string type in requestTypes) {
			foreach (FacebookAppRequest request in SingletonMonoBehaviour<FacebookManager>.Instance.AppRequests) {
				if (request.Data==type) count++;
			}
		}
		return count;
	}
	
	private void OnClick(GameObject go) {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Map Screen - Facebook Notifications Clicked", new string[]{"Messages = "+quantityLabel.text});
		FacebookRequestsPopup.Show();
	}
}
