/*
 * Opens the coin purchase popup when this object receives OnClick.
 */
using UnityEngine;

public class StoreButton : MonoBehaviour {
	private void OnClick() {
		BuyCoinsPopup.Show();
	}
}
