/*
 * Collects every store product whose Id starts with the currency-pack prefix and sorts them by Id.
 * It hands them to the buttons by index and hides any buttons left over. Show logs the event and
 * opens the shared popup through Display.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuyCoinsPopup : SingletonPopup<BuyCoinsPopup> {
    public BuyCoinsButton[] buyCoinButtons;

    List<PurchasableItem> coinPacks;

	// Use this for initialization
	void Start () {
        coinPacks = new List<PurchasableItem>();
        foreach (PurchasableItem product in StoreManager.Instance.Products) {
            if (product.Id.StartsWith(CurrencyManager.CURRENCY_PACK_ID_PREFIX)) {
                coinPacks.Add(product);
            }
        }

        // Sorting by Id fixes the button order, so an Id ending in Pack1 sorts before one ending
        // in Pack2.
        coinPacks.Sort(delegate(PurchasableItem x, PurchasableItem y) {
            return x.Id.CompareTo(y.Id);
        });

        int i = 0;
        for (; i < coinPacks.Count && i < buyCoinButtons.Length; i++) {
            buyCoinButtons[i].Setup(coinPacks[i]);
        }
        // i carries on from the first loop. With 3 packs and 4 buttons, only the fourth button is
        // hidden. Packs beyond the button count get no button.
        for (; i < buyCoinButtons.Length; i++) {
            NGUITools.SetActive(buyCoinButtons[i].gameObject, false);
        }
	}

    void CloseClicked() {
        Dismiss();
    }

    /// <summary>
    /// opens up a popup to buy currency
    /// </summary>
    public static void Show() {
        FlurryManager.Instance.LogEvent("Buy Coins Popup - Displayed Popup");
        Display("UI/BuyCoinsPopup");
    }
}
