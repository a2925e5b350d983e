/*
 * Fills one coin-pack button from a store product and starts that purchase when clicked. Setup
 * must run before any click, because OnPurchaseClick reads the stored product's Id.
 */
using UnityEngine;

public class BuyCoinsButton : MonoBehaviour {
    public SpriteRenderer packImage;
    public UILabel coinLabel;
    public UILabel costLabel;
    public UILabel saveLabel;

    PurchasableItem product;

    public void Setup(PurchasableItem product) {
        this.product = product;
        coinLabel.text = CurrencyManager.Instance.AmountForCurrencyPack(product.Id).ToString();
        costLabel.text = product.localizedPriceString;
        if (saveLabel != null) {
            // The savings label is optional. A null saveLabel skips the bonus text, while the coin
            // count and price are always set.
            saveLabel.text = "BONUS\n" + CurrencyManager.Instance.SavingsForCurrencyPack(product.Id).ToString() + "%";
        }
    }

    void OnPurchaseClick() {
        // Without a valid network connection, nothing is logged and no purchase starts.
        if (WebServiceManager.Instance.HasValidNetworkConnection(true)) {
            FlurryManager.Instance.LogEvent("Buy Coins Popup - Purchase Clicked", new string[] { "Product = " + product.Id });
            StoreManager.Instance.PurchaseItem(product);
        }
    }
}
