/*
 * Shows and hides the popups that overlay a screen. The callers place each popup (SingletonPopup
 * adds it under the GUI camera's first child; the other panels sit in their scene). Display
 * activates the popup and slides it in from below (upDirection) or from above to where it rests.
 * Dismiss tells the popup by OnPopupDismissed, then deactivates it, so it can be shown again; it
 * also takes a panel that was shown by SetActive, and ignores null. NoActivePopups is true when
 * no popup is still active, whether Display showed it or it was opened with an OverlayPopupPanel.
 */
using UnityEngine;
using System.Collections.Generic;

public static class OverlayPopup
{
	private const float SLIDE_DURATION = 0.25f;
	private const float SLIDE_DISTANCE = 1000f;

	private static List<GameObject> popups = new List<GameObject>();
	private static Dictionary<GameObject, Vector3> restPositions = new Dictionary<GameObject, Vector3>();

	public static bool NoActivePopups
	{
		get
		{
			popups.RemoveAll(p => p == null || !NGUITools.GetActive(p));
			return popups.Count == 0;
		}
	}

	public static void Opened(GameObject popup)
	{
		popups.Remove(popup);
		popups.Add(popup);
	}

	public static void Display(GameObject popup, bool upDirection)
	{
		if (popup == null) return;
		Opened(popup);
		if (NGUITools.GetActive(popup)) return;

		if (!restPositions.ContainsKey(popup)) restPositions[popup] = popup.transform.localPosition;
		Vector3 rest = restPositions[popup];
		NGUITools.SetActive(popup, true);
		popup.transform.localPosition = rest + (upDirection ? Vector3.down : Vector3.up) * SLIDE_DISTANCE;
		TweenPosition.Begin(popup, SLIDE_DURATION, rest);
	}

	public static void Dismiss(GameObject popup)
	{
		if (popup == null) return;
		popups.Remove(popup);
		if (!NGUITools.GetActive(popup)) return;

		// A popup dismissed while it slides in stops where it rests
		if (restPositions.ContainsKey(popup))
		{
			TweenPosition tween = popup.GetComponent<TweenPosition>();
			if (tween != null) tween.enabled = false;
			popup.transform.localPosition = restPositions[popup];
		}
		popup.SendMessage("OnPopupDismissed", SendMessageOptions.DontRequireReceiver);
		NGUITools.SetActive(popup, false);
	}
}
