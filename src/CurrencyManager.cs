/*
 * Owns the coin currency: it reads the balance from Unibiller, debits it for power-ups, level
 * gates, lives, moves, time, fire clearing and capacity upgrades, and credits it for video ads.
 * Each paid action applies its effect only when the debit succeeds, and otherwise opens the
 * buy-coins popup. Video-ad requests store a reward kind and callback in fields that
 * ADCOnVideoFinished reads when AdColony reports the end of a video. Capacity upgrades hold their
 * callback in onUpgrade until CallOnUpgrade fires it once.
 */
using System;
using UnityEngine;

public class CurrencyManager : SingletonMonoBehaviour<CurrencyManager> {

    public const string CURRENCY = "coins";

    /// <summary>
    /// Product Ids with this prefix are treated as coin packs by BuyCoinsPopup and by the pack
    /// lookups below.
    /// </summary>
    public const string CURRENCY_PACK_ID_PREFIX = "com.renvilia.DragonKingdoms.CurrencyPack";

	// Currency pack plurality and price points for display purposes
	public const string CURRENCY_STRING_SINGLE = "Coin";
	public const string CURRENCY_STRING_PLURAL = "Coins";
	public const int AMOUNT_FOR_CURRENCY_PACK_1 = 20;
	public const int AMOUNT_FOR_CURRENCY_PACK_2 = 110;
	public const int AMOUNT_FOR_CURRENCY_PACK_3 = 230;
	public const int AMOUNT_FOR_CURRENCY_PACK_4 = 600;
	public const int SAVINGS_FOR_CURRENCY_PACK_1 = 0;
	public const int SAVINGS_FOR_CURRENCY_PACK_2 = 10;
	public const int SAVINGS_FOR_CURRENCY_PACK_3 = 15;
	public const int SAVINGS_FOR_CURRENCY_PACK_4 = 20;

	// Dedicated cost vars
	public const int COST_EXTRA_LIVES = 15;
	public const int COST_EXTRA_MOVES = 10;
	public const int COST_EXTRA_TIME = 10;
	public const int COST_CLEAR_FIRE = 10;
	public const int COST_CAPACITY_UPGRADE = 50;
	
	// Other monetization modifiers
	public const int COST_LEVEL_GATE = 10;
	public const int VIDEO_AD_COIN_REWARD_AMOUNT = 0;

	// Move/time and fire rewards for free/paid modifiers
	public const int FREE_EXTRA_MOVES_AMOUNT = 2;
	public const int FREE_EXTRA_TIME_AMOUNT = 10;
	public const float FREE_CLEAR_FIRE_AMOUNT = 0.5f;

	public const int PAID_EXTRA_MOVES_AMOUNT = 5;
	public const int PAID_EXTRA_TIME_AMOUNT = 20;
	public const float PAID_CLEAR_FIRE_AMOUNT = 1f;
	
	// Continue flow incrementing cost multipliers
	public const float CONTINUE_COST_MULTIPLIER_INCREMENT = 0.5f;
	
	public const int MAX_CAPACITY_UPGRADE = 1;
	
    public static float[] COIN_REWARD_PROBABILITIES = new float[] {
        0f, 0f, 0.7f, 0.25f, 0.05f
    };

    #region ADC VARIABLES
    const string ADC_APPID = "YOUR_ADCOLONY_APP_ID";
    const string ADC_ZONEID = "YOUR_ADCOLONY_ZONE_ID";

    VideoAdReward videoAdReward;
    RewardDelegate onReward;
    UpgradeDelegate onUpgrade;
    #endregion

    /// <summary>
    /// Subscribing here lets ADCOnVideoFinished deliver rewards for videos started by this manager.
    /// The StoreManager check only writes a log line in debug builds.
    /// </summary>
    protected override void Init() {
        if (!StoreManager.Instance.Initialized && Debug.isDebugBuild) {
            Debug.Log("Initializing StoreManager.");
        }

        AdColony.Configure(GameInfo.Version, ADC_APPID, new string[] { ADC_ZONEID });
        AdColony.OnVideoFinished += ADCOnVideoFinished;
    }

    public int Balance {
        get {
            // The Unibiller balance is cast to int, which truncates any fractional part toward
            // zero.
            return (int)Unibiller.GetCurrencyBalance(CURRENCY);
        }
    }

    #region CurrencyPack
    /// <summary>
    /// A pack is matched by prefix and then by its final character, so an Id ending in "3" reads
    /// AmountForCurrencyPack3. Only the last character counts, so an Id ending in "12" reads pack
    /// 2. Ids without the prefix, or ending in any other character, return 0.
    /// </summary>
    public int AmountForCurrencyPack(string packId) {
        if (packId.StartsWith(CURRENCY_PACK_ID_PREFIX)) {
            if (packId.EndsWith("1")) {
                return GameParameters.Instance.GetIntValue(GameParameters.Key.AmountForCurrencyPack1);
            } else if (packId.EndsWith("2")) {
                return GameParameters.Instance.GetIntValue(GameParameters.Key.AmountForCurrencyPack2);
            } else if (packId.EndsWith("3")) {
                return GameParameters.Instance.GetIntValue(GameParameters.Key.AmountForCurrencyPack3);
            } else if (packId.EndsWith("4")) {
                return GameParameters.Instance.GetIntValue(GameParameters.Key.AmountForCurrencyPack4);
            }
        }
        return 0;
    }

    /// <summary>
    /// Uses the same prefix and last-character lookup to return the bonus percentage shown by
    /// BuyCoinsButton, or 0 for an Id that doesn't match.
    /// </summary>
    public int SavingsForCurrencyPack(string packId) {
        if (packId.StartsWith(CURRENCY_PACK_ID_PREFIX)) {
            if (packId.EndsWith("1")) {
                return GameParameters.Instance.GetIntValue(GameParameters.Key.SavingsForCurrencyPack1);
            }
            else if (packId.EndsWith("2")) {
                return GameParameters.Instance.GetIntValue(GameParameters.Key.SavingsForCurrencyPack2);
            }
            else if (packId.EndsWith("3")) {
                return GameParameters.Instance.GetIntValue(GameParameters.Key.SavingsForCurrencyPack3);
            }
            else if (packId.EndsWith("4")) {
                return GameParameters.Instance.GetIntValue(GameParameters.Key.SavingsForCurrencyPack4);
            }
        }
        return 0;
    }

    #endregion

    #region Extra Lives
    public enum BuyGateStep {
        Buy,
        GetFree,
        GetCash,
        Continue,
    }
    public delegate void BuyGateDelegate();

    #endregion

    #region PowerUps
    public void BuyPowerUp(PowerUps.Type powerup) {
        FinishBuyingPowerUp(powerup);
    }

    /// <summary>
    /// On success the inventory grows by the power-up's configured quantity rather than by one.
    /// When the debit returns false, nothing is added and the buy-coins popup opens.
    /// </summary>
    void FinishBuyingPowerUp(PowerUps.Type powerup) {
        if (Unibiller.DebitBalance(CURRENCY, PowerUps.CostForPowerup(powerup))) {
            SaveData.AddPowerUpInventory(powerup, PowerUps.GetPowerUpQuantity(powerup));
        }
        else {
            BuyCoinsPopup.Show();
        }
    }
    #endregion

    #region Gate Step Buy
    /// <summary>
    /// The gate is saved and onBuyGate is invoked only after a successful debit. onBuyGate is
    /// called without a null check, so callers must pass one.
    /// </summary>
    public void BuyGate(PuzzlePackage package, int level, BuyGateDelegate onBuyGate) {
        if (Unibiller.DebitBalance(CURRENCY, GameParameters.Instance.GetIntValue(GameParameters.Key.CostForLevelGate))) {
            SaveData.SaveHighestGate(package, level);
            onBuyGate();
        }
        else {
            BuyCoinsPopup.Show();
        }
    }
    #endregion

    public void BuyExtraLives() {
        if (Unibiller.DebitBalance(CURRENCY, GameParameters.Instance.GetIntValue(GameParameters.Key.CostForExtraLives))) {
            // A purchase refills lives to LIFE_MAXIMUM rather than adding a fixed count.
            SaveData.Lives = SaveData.LIFE_MAXIMUM;
        }
        else {
            BuyCoinsPopup.Show();
        }
    }

    public delegate void RewardDelegate();
    public void GetFreeMoves(RewardDelegate onReward) {
        if (WebServiceManager.Instance.HasValidNetworkConnection(true)) {
            // The reward kind and callback wait in fields until ADCOnVideoFinished reads them. A
            // second request made before the video ends replaces the first.
            videoAdReward = VideoAdReward.Moves;
            this.onReward = onReward;
            AdColony.ShowVideoAd(ADC_ZONEID);
        }
    }

    public void BuyExtraMoves(RewardDelegate onReward,float costMultiplier) {
        // The float cost is multiplied and then truncated to int before debiting. A cost of 10
        // with a multiplier of 1.5 debits 15, while 1.25 debits 12.
        if (Unibiller.DebitBalance(CURRENCY, (int)(GameParameters.Instance.GetFloatValue(GameParameters.Key.CostForExtraMoves) * costMultiplier))) {
            if (onReward != null) {
                onReward();
            }
        }
        else {
            BuyCoinsPopup.Show();
        }
    }

    public void GetFreeTime(RewardDelegate onReward) {
        if (WebServiceManager.Instance.HasValidNetworkConnection(true)) {
            videoAdReward = VideoAdReward.Moves;
            this.onReward = onReward;
            AdColony.ShowVideoAd(ADC_ZONEID);
        }
    }

    /// <summary>
    /// Follows the same debit-then-reward steps as BuyExtraMoves, using the extra-time cost.
    /// </summary>
    public void BuyExtraTime(RewardDelegate onReward,float costMultiplier) {
        if (Unibiller.DebitBalance(CURRENCY, (int)(GameParameters.Instance.GetFloatValue(GameParameters.Key.CostForExtraTime) * costMultiplier))) {
            if (onReward != null) {
                onReward();
            }
        }
        else {
            BuyCoinsPopup.Show();
        }
    }

    public void FreeClearFire(RewardDelegate onReward) {
        if (WebServiceManager.Instance.HasValidNetworkConnection(true)) {
            videoAdReward = VideoAdReward.Fire;
            this.onReward = onReward;
            AdColony.ShowVideoAd(ADC_ZONEID);
        }
    }

    /// <summary>
    /// Follows the same debit-then-reward steps, using the clear-fire cost.
    /// </summary>
    public void BuyClearFire(RewardDelegate onReward, float costMultiplier) {
        if (Unibiller.DebitBalance(CURRENCY, (int)(GameParameters.Instance.GetFloatValue(GameParameters.Key.CostForClearFire) * costMultiplier))) {
            if (onReward != null) {
                onReward();
            }
        }
        else {
            BuyCoinsPopup.Show();
        }
    }

    #region Capacity Upgrade
    public delegate void UpgradeDelegate(bool upgraded);
    /// <summary>
    /// The result reaches the caller through CallOnUpgrade: true after a paid upgrade, and false on
    /// decline or at the cap. A failed debit only opens the buy-coins popup and leaves the callback
    /// stored.
    /// </summary>
    public void BuyCapacityUpgrade(UpgradeDelegate onUpgrade = null, bool skipConfirmation = false, bool notifyDrop = false, string dropSprite = "") {
        if (SaveData.CapacityUpgrades < MAX_CAPACITY_UPGRADE) {
            if (onUpgrade != null) {
                // A null argument keeps any callback stored by an earlier call rather than
                // clearing it.
                this.onUpgrade = onUpgrade;
            }

            // With skipConfirmation the debit happens at once. Otherwise BackpackUpgradePopup
            // receives a confirm delegate that debits and a cancel delegate that reports false.
            if (skipConfirmation) {
                if (Unibiller.DebitBalance(CURRENCY, GameParameters.Instance.GetIntValue(GameParameters.Key.CostForCapacityUpgrade))) {
                    SaveData.UpgradePowerUpLimits();
                    CallOnUpgrade(true);
                }
                else {
                    BuyCoinsPopup.Show();
                }
            }
            else {
                BackpackUpgradePopup.Display(delegate() {
                    if (Unibiller.DebitBalance(CURRENCY, GameParameters.Instance.GetIntValue(GameParameters.Key.CostForCapacityUpgrade))) {
                        SaveData.UpgradePowerUpLimits();
                        CallOnUpgrade(true);
                    }
                    else {
                        BuyCoinsPopup.Show();
                    }
                }, delegate() {
                        CallOnUpgrade(false);
                    }, notifyDrop, dropSprite);
            }
        }
        else {
            // At the cap no debit happens, and closing the message reports false through
            // CallOnUpgrade.
            GenericPopup.ShowMessage("Backpack is Full :(", "It looks like you are carrying too much.\n\nYou'll need to free up some space before you can carry more items.", delegate() {
                CallOnUpgrade(false);
            });
        }
    }

    /// <summary>
    /// Fires the stored callback at most once and then clears it, so a later outcome cannot reach
    /// an earlier caller.
    /// </summary>
    void CallOnUpgrade(bool upgraded) {
        if (onUpgrade != null) {
            onUpgrade(upgraded);
            onUpgrade = null;
        }
    }
    #endregion

    public bool IsVideoAdAvailable {
        get {
            return AdColony.IsVideoAvailable(ADC_ZONEID);
        }
    }

    /// <summary>
    /// Marks the reward as coins. No callback is stored because ADCOnVideoFinished applies the coin
    /// reward itself.
    /// </summary>
    public void ShowVideoAd() {
        if (WebServiceManager.Instance.HasValidNetworkConnection(true)) {
            videoAdReward = VideoAdReward.Coins;
            AdColony.ShowVideoAd(ADC_ZONEID);
        }
    }

    #region AdColony
    enum VideoAdReward {
        Coins,
        Moves,
        Time,
        Fire,
    }
    /// <summary>
    /// When ad_shown is false, no reward is given. Coins credits VIDEO_AD_COIN_REWARD_AMOUNT and
    /// shows a message. Moves and Fire call the stored onReward without a null check, so it must
    /// have been set by a free-reward request.
    /// </summary>
    void ADCOnVideoFinished(bool ad_shown) {
        if (!ad_shown) return;

        if (videoAdReward == VideoAdReward.Coins) {
            Unibiller.CreditBalance(CURRENCY, VIDEO_AD_COIN_REWARD_AMOUNT);

            GenericPopup.ShowMessage("", "You received " + VIDEO_AD_COIN_REWARD_AMOUNT.ToString() + " " + CURRENCY_STRING_SINGLE.ToLower() + ".");
        }
        else if (videoAdReward == VideoAdReward.Moves) {
            onReward();
        }
        else if (videoAdReward == VideoAdReward.Fire) {
            onReward();
        }
    }
    #endregion

    #region Cheats
    public void AwardCoins(int amount) {
        Unibiller.CreditBalance(CURRENCY, amount);
    }

    public void ResetCoins() {
        // Clears the balance by debiting exactly the current amount.
        Unibiller.DebitBalance(CURRENCY, Unibiller.GetCurrencyBalance(CURRENCY));
    }
    #endregion
}
