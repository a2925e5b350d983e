/*
 * Put by the scene on each panel that overlays a screen, however it is opened (Display or
 * SetActive): while the panel is active, OverlayPopup counts it as an open popup.
 */
using UnityEngine;

public class OverlayPopupPanel : MonoBehaviour
{
	void OnEnable()
	{
		OverlayPopup.Opened(gameObject);
	}
}
