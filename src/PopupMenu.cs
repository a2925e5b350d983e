/*
 * Toggles a settings object on and off, and opens the lives panel, whose own Update then keeps it
 * current.
 */
using UnityEngine;

public class PopupMenu : MonoBehaviour {
	
	public GameObject settingsPopup;
	public GetMoreLives getMoreLivesPopup;

	public void ToggleSettings() {
		NGUITools.SetActive(this.settingsPopup, !NGUITools.GetActive(this.settingsPopup));
	}

	public void ShowGetMoreLives() {
		NGUITools.SetActive(this.getMoreLivesPopup.gameObject, true);
	}
}
