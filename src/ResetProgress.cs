/*
 * A confirmation panel that shows or hides itself. On Reset it logs, clears the save file and then
 * hides itself again.
 */
using UnityEngine;

public class ResetProgress : MonoBehaviour {
	public void TogglePanel() {
		NGUITools.SetActive(this.gameObject, !NGUITools.GetActive(this.gameObject));
	}
	
	private void Reset() {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Settings - Progress Reset");

		SaveData.ClearSaveFile();
	
		this.TogglePanel();
	}
}
