/*
 * Map node at the end of the route: its label reads "...", and tapping it when not locked logs an
 * event and opens the to-be-continued popup.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EndNode : MapNode {
	protected override void HandleTap() {
		if (nodeState != NodeState.Locked) {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Map Screen - End Node Clicked");
            ToBeContinuedPopup.Display();
		}
	}
	
	protected override void Configure() {
		base.Configure();
		
		UILabel label = this.gameObject.GetComponentInChildren<UILabel>();
		label.text = "...";
	}
}
