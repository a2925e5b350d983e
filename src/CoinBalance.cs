/*
 * Redraws the coin label from the currency balance every frame and opens the buy-coins popup on
 * click, logging the balance as shown.
 */
using UnityEngine;

public class CoinBalance : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        coinLabel.text = CurrencyManager.Instance.Balance.ToString();
	}

    public UILabel coinLabel;

    void OnBuyClick() {
        FlurryManager.Instance.LogEvent("Map Screen - Coin Balance Clicked", new string[] { "Coins = " + coinLabel.text });
        BuyCoinsPopup.Show();
    }
}
