/*
 * Shows a single power-up either for buying with coins or for using from inventory. ShowPowerUp
 * fills the labels from PowerUps and stores the type, then the public Show methods set the mode.
 * Update redraws the count every frame and picks which button group is visible. In Use mode an
 * empty inventory swaps in the purchase group, so BuyClicked buys instead of using.
 */
using UnityEngine;

public class BuyPowerUpPopup : SingletonPopup<BuyPowerUpPopup> {

    private enum Mode {
        Purchase,
        Use,
    }

    public delegate void UseDelegate();

    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UISprite iconSprite;
    public UILabel quantityLabel;
    public GameObject purchaseRoot;
    public UILabel costLabel;
    public GameObject useRoot;
    public GameObject handObject;

    PowerUps.Type type;
    Mode mode;
    UseDelegate onUse;

    public static void ShowPowerUpPurchase(PowerUps.Type type) {
        BuyPowerUpPopup popup = ShowPowerUp(type);
        popup.mode = Mode.Purchase;
    }

    /// <summary>
    /// onUse runs only from BuyClicked in Use mode, and only when the inventory is above zero.
    /// </summary>
    public static void ShowPowerUpUse(PowerUps.Type type, UseDelegate onUse, bool showTutorial = false) {
        BuyPowerUpPopup popup = ShowPowerUp(type);
        popup.mode = Mode.Use;
        popup.onUse = onUse;
        NGUITools.SetActive(popup.handObject, showTutorial);
    }

    static BuyPowerUpPopup ShowPowerUp(PowerUps.Type type) {
        BuyPowerUpPopup popup = Display("UI/BuyPowerupsPopup", true);
        popup.titleLabel.text = PowerUps.TitleForPowerup(type).ToUpper();
        popup.descriptionLabel.text = PowerUps.DescriptionForPowerup(type);
        popup.iconSprite.spriteName = PowerUps.SpriteForPowerup(type);
        popup.costLabel.text = PowerUps.CostForPowerup(type).ToString();
        popup.type = type;
        return popup;
    }

    void Update() {
        quantityLabel.text = "x" + SaveData.GetPowerUpInventory(PowerUps.TypeToID(type)).ToString();
        if (mode == Mode.Purchase) {
            NGUITools.SetActive(purchaseRoot, true);
            NGUITools.SetActive(useRoot, false);
        } else if (mode == Mode.Use) {
            // In Use mode a count of 0 shows the purchase group and hides the use group. Any
            // positive count, such as 2, does the reverse.
            NGUITools.SetActive(purchaseRoot, SaveData.GetPowerUpInventory(PowerUps.TypeToID(type)) <= 0);
            NGUITools.SetActive(useRoot, SaveData.GetPowerUpInventory(PowerUps.TypeToID(type)) > 0);
        }
    }

    void CloseClicked() {
        FlurryManager.Instance.LogEvent("Power-up Popup - Close Clicked");
        Dismiss();
    }

    void BuyClicked() {
        if (mode == Mode.Purchase) {
            FlurryManager.Instance.LogEvent("Power-up Popup - Buy Clicked", new string[] { "Power-up = " + PowerUps.TitleForPowerup(type) });
            CurrencyManager.Instance.BuyPowerUp(type);
        } else if (mode == Mode.Use) {
            FlurryManager.Instance.LogEvent("Power-up Popup - Use Clicked", new string[] { "Power-up = " + PowerUps.TitleForPowerup(type), "Inventory = " + SaveData.GetPowerUpInventory(PowerUps.TypeToID(type)).ToString() });

            // With stock on hand, Use runs onUse and closes the popup. With zero stock it buys
            // instead and leaves the popup open, so after a successful buy Update swaps the use
            // group back in.
            if (SaveData.GetPowerUpInventory(PowerUps.TypeToID(type)) > 0) {
                if (onUse != null) {
                    onUse();
                }

                // Tiles are blacked out only when the objective's current freebie equals the
                // tutorial's freebie string. Each singleton is null-checked first because any of
                // them may be absent in the current scene.
                if (BoardOverlayer.Main != null && ObjectiveController.Main != null && TutorialInfo.Main != null
                    && ObjectiveController.Main.currentFreebie == TutorialInfo.Main.FreebieString) {
                        BoardOverlayer.Main.BlackoutTiles();
                }
                Dismiss();
            }
            else {
                CurrencyManager.Instance.BuyPowerUp(type);
            }
        }
    }
}
