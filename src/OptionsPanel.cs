/*
 * Quitting from options dismisses this popup, then fails the current level through
 * ObjectiveController with true.
 */
using UnityEngine;

public class OptionsPanel : MonoBehaviour {

	
	private void QuitConfirm ( )
	{
		OverlayPopup.Dismiss(this.gameObject);
		ObjectiveController.Main.FailLevel(true);
	}
}
