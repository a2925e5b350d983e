/*
 * Opens a popup offering more power-up capacity when the backpack is full. Display logs the
 * current coin balance and power-up counts to Flurry, then fills the labels on the singleton
 * popup. It also stores the caller's callbacks on that popup. When one of the two click handlers
 * runs, it closes the popup and then invokes the matching callback.
 */
using UnityEngine;

public class BackpackUpgradePopup : SingletonPopup<BackpackUpgradePopup>
{
	public delegate void UpgradeDelegate();
	public delegate void DropDelegate();
	
	public UILabel currentCapacityLabel1;
	public UILabel currentCapacityLabel2;
	public UILabel currentCapacityLabel3;
	
	public UILabel upgradeCapacityLabel1;
	public UILabel upgradeCapacityLabel2;
	public UILabel upgradeCapacityLabel3;
	
	public UILabel upgradeCostLabel;
	public UILabel noThanksLabel;
	
	public UILabel dropLabel;
	public UISprite dropSprite;
	
	public UpgradeDelegate onUpgrade;
	public DropDelegate onDrop;
		
	/// <summary>
	/// Each upgrade label shows the current limit plus that power-up's default capacity. For
	/// example, a limit of 6 and a default capacity of 3 shows 9. When notifyDrop is true, the drop
	/// label and sprite replace the "no thanks" label. The dropSprite name is assigned even when
	/// the sprite stays hidden.
	/// </summary>
	public static void Display(UpgradeDelegate onUpgrade, DropDelegate onDrop = null, bool notifyDrop = false, string dropSprite = "")
	{
		FlurryManager.Instance.LogEvent("Backpack Upgrade Popup - Displayed", new string[] { "Coins = " + CurrencyManager.Instance.Balance, "Sniper Shots = " + SaveData.GetPowerUpInventory("pu_game_hammer"), "Grenades = " + SaveData.GetPowerUpInventory("pu_game_grenade"), "Bodyguards = " + SaveData.GetPowerUpInventory("pu_game_reinforce") });
		
		BackpackUpgradePopup popup = Display("UI/BackpackUpgrade", false);
		
		popup.currentCapacityLabel1.text = SaveData.GetPowerUpLimit("pu_game_hammer").ToString();
		popup.currentCapacityLabel2.text = SaveData.GetPowerUpLimit("pu_game_grenade").ToString();
		popup.currentCapacityLabel3.text = SaveData.GetPowerUpLimit("pu_game_reinforce").ToString();
		
		popup.upgradeCapacityLabel1.text = (SaveData.GetPowerUpLimit("pu_game_hammer")   + PowerUps.DefaultCapacityForPowerupID("pu_game_hammer")).ToString();
		popup.upgradeCapacityLabel2.text = (SaveData.GetPowerUpLimit("pu_game_grenade")  + PowerUps.DefaultCapacityForPowerupID("pu_game_grenade")).ToString();
		popup.upgradeCapacityLabel3.text = (SaveData.GetPowerUpLimit("pu_game_reinforce")+ PowerUps.DefaultCapacityForPowerupID("pu_game_reinforce")).ToString();
		
		popup.upgradeCostLabel.text = GameParameters.Instance.GetStringValue(GameParameters.Key.CostForCapacityUpgrade);
		
		NGUITools.SetActive(popup.noThanksLabel.gameObject, !notifyDrop);
		NGUITools.SetActive(popup.dropLabel    .gameObject,  notifyDrop);
		NGUITools.SetActive(popup.dropSprite   .gameObject,  notifyDrop);
		
		popup.dropSprite.spriteName = dropSprite;
		
		// These replace the callbacks from any earlier Display call. A null onDrop makes
		// DropClicked only close the popup.
		popup.onUpgrade = onUpgrade;
		popup.onDrop = onDrop;
	}
		
	private void UpgradeClicked()
	{
		FlurryManager.Instance.LogEvent("Backpack Upgrade Popup - Upgrade Clicked");
		
		// The popup is dismissed before the callback runs. A null onUpgrade leaves nothing to do
		// after closing.
		BackpackUpgradePopup.Dismiss();
		
		if (onUpgrade != null) onUpgrade();
	}
	
	private void DropClicked()
	{
		FlurryManager.Instance.LogEvent("Backpack Upgrade Popup - Drop Item Clicked");
		
		BackpackUpgradePopup.Dismiss();
		
		if (onDrop != null) onDrop();
	}
}
