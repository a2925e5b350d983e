/*
 * Popup shown when the player lacks coins for a power-up, extra lives, a backpack capacity upgrade
 * or a level gate. Each static Show method logs a display event, creates the singleton popup, and
 * stores which context it serves plus any caller callbacks. Update recomputes the shortfall from
 * the live balance every frame. After coins are bought through the coins popup, the title and buy
 * button switch over without reopening. The buy button routes to the matching CurrencyManager
 * purchase or callback. Closing in the upgrade context reports a drop.
 */
using System;
using UnityEngine;

public class WatchAdsPopup : SingletonPopup<WatchAdsPopup> {
	public UILabel titleLabel;
	
	public GameObject buyItemButton;
	public UILabel buyItemLabel;
	public UILabel buyCostLabel;
	public UISprite buyIconSprite;
	
	/// <summary>
	/// Set by the Show method right after Display returns. Until then it holds PowerUp, the enum's
	/// first member and default value.
	/// </summary>
	private WatchAdsPopup.PopupContext context;
	private PowerUps.Type powerUpType;
	/// <summary>
	/// The caller's callbacks are optional; each is checked for null before it is invoked.
	/// </summary>
	private CurrencyManager.BuyGateDelegate onBuyGate;
	private BackpackUpgradePopup.UpgradeDelegate onUpgrade;
	private BackpackUpgradePopup.DropDelegate onDrop;
	
	private void Update() {
		int requiredCoins = 0;
		
        if(context == PopupContext.PowerUp) {
			// The shortfall is cost minus balance. For example, a cost of 50 with a balance of 35
			// gives 15, and the title reads YOU NEED 15 MORE COINS!. A balance of 50 or more gives
			// 0 or less, which shows the buy layout instead.
			requiredCoins = PowerUps.CostForPowerup(powerUpType) -  CurrencyManager.Instance.Balance;
		} else if(context == PopupContext.ExtraLives) {
			requiredCoins = GameParameters.Instance.GetIntValue(GameParameters.Key.CostForExtraLives) - CurrencyManager.Instance.Balance;
		} else if(context == PopupContext.UpgradeCapacity) {
			requiredCoins = GameParameters.Instance.GetIntValue(GameParameters.Key.CostForCapacityUpgrade) - CurrencyManager.Instance.Balance;
		} else if(context == PopupContext.BuyGate) {
			requiredCoins = GameParameters.Instance.GetIntValue(GameParameters.Key.CostForLevelGate) - CurrencyManager.Instance.Balance;
		}
		
		if(requiredCoins > 0) {
			DisplayForLackingCoins(requiredCoins);
		} else {
			DisplayForEnoughCoins();
		}
	}
	
	private void DisplayForLackingCoins(int requiredCoins) {
		// The singular form is used only for a shortfall of exactly 1, then uppercased to match
		// the rest of the title.
		titleLabel.text = "YOU NEED " + requiredCoins.ToString() + " MORE " + ((requiredCoins == 1) ? "Coin" : "Coins").ToUpper() + "!";
		// Hiding the buy button leaves only the coin purchase on offer until the balance covers
		// the cost.
		NGUITools.SetActive(buyItemButton, false);
	}
	
	private void DisplayForEnoughCoins() {
		titleLabel.text = "YOU HAVE ENOUGH " + "Coins".ToUpper() + "!";
		NGUITools.SetActive(buyItemButton, true);
		
		if(context == PopupContext.PowerUp) {
			buyItemLabel.text = 				"BUY ITEM";
			buyIconSprite.spriteName = 			PowerUps.SpriteForPowerup(powerUpType);
			// Power-up costs come from PowerUps. The other contexts read their cost from
			// GameParameters as strings, so the label shows the configured value as stored.
			buyCostLabel.text = 				PowerUps.CostForPowerup(powerUpType).ToString();
		} else if(context == PopupContext.ExtraLives) {
			buyItemLabel.text = 				"BUY LIVES";
			buyIconSprite.spriteName = 			"icon_lives";
			buyCostLabel.text = 				GameParameters.Instance.GetStringValue(GameParameters.Key.CostForExtraLives);
		} else if(context == PopupContext.UpgradeCapacity) {
			buyItemLabel.text = 				"BUY UPGRADE";
			buyIconSprite.spriteName = 			"icon_backpack";
			buyCostLabel.text = 				GameParameters.Instance.GetStringValue(GameParameters.Key.CostForCapacityUpgrade);
		} else if(context == PopupContext.BuyGate) {
            buyItemLabel.text =                 "UNLOCK GATE";
            buyIconSprite.spriteName =          "icon_backpack";
            buyCostLabel.text =                 GameParameters.Instance.GetStringValue(GameParameters.Key.CostForLevelGate);
        }
	}
	
	private void CloseClicked() {
		Dismiss();
		// Only the capacity-upgrade context treats closing as refusing, so onDrop tells the caller
		// the upgrade was not bought.
		if(context == PopupContext.UpgradeCapacity && onDrop != null) {
			onDrop();
		}
	}
	
	private void OnPurchaseCoinsClick() {
        FlurryManager.Instance.LogEvent("Insufficient Coins Popup - Purchase Coins Clicked");
        
        // This popup stays open underneath. Its Update picks up the new balance once coins arrive.
        BuyCoinsPopup.Show();
	}
	
	private void OnBuyItemClick() {
		OverlayPopup.Dismiss(gameObject);
		
		if(context == PopupContext.PowerUp) {
            FlurryManager.Instance.LogEvent("Insufficient Coins Popup - Buy Clicked", "Type = Power-up");
            
            CurrencyManager.Instance.BuyPowerUp(powerUpType);
		} else if(context == PopupContext.ExtraLives) {
            FlurryManager.Instance.LogEvent("Insufficient Coins Popup - Buy Clicked", "Type = Extra Lives");
            
			CurrencyManager.Instance.BuyExtraLives();
		} else if(context == PopupContext.UpgradeCapacity) {
            FlurryManager.Instance.LogEvent("Insufficient Coins Popup - Buy Clicked", "Type = Backpack Upgrade");
            
			// The result callback maps success to onUpgrade and failure to onDrop, so the caller
			// hears exactly one outcome.
			CurrencyManager.Instance.BuyCapacityUpgrade((bool upgraded) => {
				if(upgraded) {
					if(onUpgrade != null) {
						onUpgrade();
					}
				} else {
					if(onDrop != null) {
						onDrop();
					}
				}
			}, true, false, string.Empty);
		} else if(context == PopupContext.BuyGate) {
            FlurryManager.Instance.LogEvent("Insufficient Coins Popup - Buy Clicked", "Type = Buy Gate");
			// The gate purchase itself is left to the caller's callback. Without one, the click
			// only logs the event and closes the popup.
			if(onBuyGate != null) {
				onBuyGate();
			}
		}
	}
	
	public static WatchAdsPopup ShowPowerUp(PowerUps.Type type) {
        FlurryManager.Instance.LogEvent("Insufficient Coins Popup - Displayed",
                                        "Coins = " + CurrencyManager.Instance.Balance.ToString(),
                                        "Type = Power-up",
                                        "Power-up = " + PowerUps.TitleForPowerup(type));
        
		WatchAdsPopup popup = Display("UI/WatchAdsPopup", false);
		// Context and callbacks are set on the returned instance. Update reads them on the
		// following frames to choose costs and labels.
		popup.context = 										WatchAdsPopup.PopupContext.PowerUp;
		popup.powerUpType = 									type;
		return popup;
	}
	
	public static WatchAdsPopup ShowExtraLives() {
        FlurryManager.Instance.LogEvent("Insufficient Coins Popup - Displayed", "Coins = " + CurrencyManager.Instance.Balance.ToString(), "Type = Extra Lives");
        
		WatchAdsPopup popup = Display("UI/WatchAdsPopup", false);
		popup.context = 										WatchAdsPopup.PopupContext.ExtraLives;
		return popup;
	}
	
	public static WatchAdsPopup ShowBuyGate(CurrencyManager.BuyGateDelegate onBuyGate = null) {
        FlurryManager.Instance.LogEvent("Insufficient Coins Popup - Displayed", "Coins = " + CurrencyManager.Instance.Balance.ToString(), "Type = Buy Gate");
        
        WatchAdsPopup popup = Display("UI/WatchAdsPopup", false);
		popup.context = PopupContext.BuyGate;
		popup.onBuyGate = onBuyGate;
		return popup;
	}
	
	public static WatchAdsPopup ShowUpgradeCapacity(BackpackUpgradePopup.UpgradeDelegate onUpgrade = null, BackpackUpgradePopup.DropDelegate onDrop = null) {
        FlurryManager.Instance.LogEvent("Insufficient Coins Popup - Displayed", "Coins = " + CurrencyManager.Instance.Balance.ToString(), "Type = Backpack Upgrade");
        
		WatchAdsPopup popup = Display("UI/WatchAdsPopup", false);
		popup.context = WatchAdsPopup.PopupContext.UpgradeCapacity;
		popup.onUpgrade = onUpgrade;
		popup.onDrop = onDrop;
		return popup;
	}
	
	/// <summary>
	/// Selects the cost source, labels, icon and buy action used throughout the popup.
	/// </summary>
	private enum PopupContext {
		PowerUp,
		ExtraLives,
		UpgradeCapacity,
        BuyGate
	}
}
