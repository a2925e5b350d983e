/*
 * Shows one shared purchase dialog set up for either a power-up or extra lives. It stores the
 * caller's callback, which the buy button invokes with the popup itself. Each Show method sets the
 * title, message, quantity and button text, and chooses which kind of icon is visible. The popup
 * doesn't close itself on buy, so the callback decides, for example by calling DismissPopup.
 */
using UnityEngine;

public class StoreKitPopup : SingletonPopup<StoreKitPopup> {
    public delegate void BuyCallbackDelegate(StoreKitPopup popup);

    public UILabel titleLabel;
    public UILabel messageLabel;
    public SpriteRenderer iconSpriteRenderer;
    public UISprite iconUISprite;
    public UILabel quantityLabel;
    public UILabel buyLabel;
    public GameObject buyButton;
    public GameObject closeButton;

	public Sprite[] PowerUpSprites;

    BuyCallbackDelegate mCallback;
	
	/// <summary>
	/// mCallback is invoked without a null check, so a Show method must have run with a non-null
	/// callback.
	/// </summary>
	void BuyClicked() {
        mCallback(this);
    }

    void CloseClicked() {
        Dismiss();
    }

    /// <summary>
    /// This public wrapper lets callbacks outside the class close the popup, since Dismiss is
    /// protected.
    /// </summary>
    public void DismissPopup() {
        Dismiss();
    }

    public static StoreKitPopup ShowPowerUp(string title, string message, PowerUps.Type type, int quantity, string button, bool dismissable, BuyCallbackDelegate callback) {
        StoreKitPopup popup = Display("UI/IAPPopup");
        popup.mCallback = callback;
        popup.titleLabel.text = title;
        popup.messageLabel.text = message;
        // Power-ups use the SpriteRenderer icon and hide the UISprite, while extra lives do the
        // opposite.
        NGUITools.SetActive(popup.iconSpriteRenderer.gameObject, true);
        NGUITools.SetActive(popup.iconUISprite.gameObject, false);
        // The enum value indexes PowerUpSprites, so that array must be ordered like PowerUps.Type.
        popup.iconSpriteRenderer.sprite = popup.PowerUpSprites[(int)type];
        // A quantity of 0 or less leaves the label empty, while 3 shows "x3".
        popup.quantityLabel.text = quantity > 0 ? "x" + quantity.ToString() : string.Empty;
        popup.buyLabel.text = button;
        // dismissable controls only the close button. Without it, closing the popup is left to the
        // callback.
        NGUITools.SetActive(popup.closeButton, dismissable);
        return popup;
    }

    public static StoreKitPopup ShowExtraLives(string title, string message, int quantity, string button, bool dismissable, BuyCallbackDelegate callback) {
        StoreKitPopup popup = Display("UI/IAPPopup");
        popup.mCallback = callback;
        popup.titleLabel.text = title;
        popup.messageLabel.text = message;
        NGUITools.SetActive(popup.iconSpriteRenderer.gameObject, false);
        NGUITools.SetActive(popup.iconUISprite.gameObject, true);
        popup.iconUISprite.spriteName = "icon_lives";
        popup.quantityLabel.text = quantity > 0 ? "x" + quantity.ToString() : string.Empty;
        popup.buyLabel.text = button;
        NGUITools.SetActive(popup.closeButton, dismissable);
        return popup;
    }
}
