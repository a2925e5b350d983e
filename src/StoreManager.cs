/*
 * Wraps the Unibill billing plugin as a singleton. Init subscribes to the biller's events before
 * starting it, and OnDestroy removes the same handlers. When the biller is ready, the product list
 * is cached. Once per install, past purchase counts are also replayed to Flurry as historical
 * events, guarded by a PlayerPrefs flag. Starting a purchase shows a loading overlay, which the
 * cancel and complete handlers hide. A completed coin-pack purchase is logged, and the player is
 * told the coin amount configured for that pack in GameParameters.
 */
using UnityEngine;
using System;

public class StoreManager : SingletonMonoBehaviour<StoreManager> {
    /// <summary>
    /// PlayerPrefs key for the one-time flag. PlayerPrefs.GetInt returns 0 for a missing key, so a
    /// fresh install reads as not yet sent.
    /// </summary>
    private const string HAS_SENT_FLURRY_DATA_KEY = "StoreManager_HasSentFlurryData";
    
    /// <summary>
    /// Starts empty and is replaced only when the biller reports ready, so Products is empty and
    /// HasPurchased is false before then.
    /// </summary>
    private PurchasableItem[] mProducts = new PurchasableItem[0];
    
    protected override void Init() {
        Unibiller.onBillerReady += OnInitialization;
        Unibiller.onPurchaseCancelled += OnPurchaseCancelled;
        Unibiller.onPurchaseCompleteEvent += OnPurchaseCompleted;
        Unibiller.onPurchaseRefunded += OnPurchaseRefunded;
        Unibiller.onTransactionsRestored += OnTransactionRestored;
        
        // The handlers are attached before initialising, so a ready event raised during
        // initialisation still reaches OnInitialization.
        Unibiller.Initialise(null);
    }
    
    protected override void OnDestroy() {
        Unibiller.onBillerReady -= OnInitialization;
        Unibiller.onPurchaseCancelled -= OnPurchaseCancelled;
        Unibiller.onPurchaseCompleteEvent -= OnPurchaseCompleted;
        Unibiller.onPurchaseRefunded -= OnPurchaseRefunded;
        Unibiller.onTransactionsRestored -= OnTransactionRestored;
        
        base.OnDestroy();
    }
    
    private void OnInitialization(UnibillState state) {
        mProducts = Unibiller.AllPurchasableItems;
        // The flag is written only after the events are sent, so the replay runs at most once per
        // install, or again if PlayerPrefs is cleared.
        if(!HasSentFlurryData) {
            SendFlurryData();
            HasSentFlurryData = true;
        }
    }
    
    private void OnPurchaseCancelled(PurchasableItem item) {
        LoadingOverlay.Hide();
        
        FlurryManager.Instance.LogEvent("Buy Coins Popup - Purchase Cancelled", "Product = " + item.Id);
    }
    
    private void OnPurchaseCompleted(PurchaseEvent purchase) {
        LoadingOverlay.Hide();
            
        // Only ids with the coin-pack prefix get the log entry, the coins message and the banner
        // change; any other product only hides the overlay.
        if(purchase.PurchasedItem.Id.StartsWith("com.renvilia.DragonKingdoms.CurrencyPack")) {
            FlurryManager.Instance.LogEvent("Buy Coins Popup - Purchase Completed", "Product = " + purchase.PurchasedItem.Id);
            // The count stays 0 for an id that has the prefix but matches none of the four packs
            // below, and that 0 is what the message shows.
            int numberOfCoins = 0;
            if(purchase.PurchasedItem.Id == "com.renvilia.DragonKingdoms.CurrencyPack1") {
                numberOfCoins = GameParameters.Instance.GetIntValue(GameParameters.Key.AmountForCurrencyPack1);
            } else if(purchase.PurchasedItem.Id == "com.renvilia.DragonKingdoms.CurrencyPack2") {
                numberOfCoins = GameParameters.Instance.GetIntValue(GameParameters.Key.AmountForCurrencyPack2);
            } else if(purchase.PurchasedItem.Id == "com.renvilia.DragonKingdoms.CurrencyPack3") {
                numberOfCoins = GameParameters.Instance.GetIntValue(GameParameters.Key.AmountForCurrencyPack3);
            } else if(purchase.PurchasedItem.Id == "com.renvilia.DragonKingdoms.CurrencyPack4") {
                numberOfCoins = GameParameters.Instance.GetIntValue(GameParameters.Key.AmountForCurrencyPack4);
            }
            
            GenericPopup.ShowMessage(string.Empty, "You received " + numberOfCoins.ToString() + " coins.", null, false);
            AdMobManager.Instance.HideBanner();
        }
    }
    
    private void OnPurchaseRefunded(PurchasableItem item) {
    }
    
    private void OnTransactionRestored(bool success) {
    }
    
    public bool Initialized {
        get {
            return Unibiller.Initialised;
        }
    }

    public PurchasableItem[] Products {
        get {
            return mProducts;
        }
    }

    public void PurchaseItem(PurchasableItem item) {
        LoadingOverlay.Show();
        Unibiller.initiatePurchase(item, string.Empty);
    }
    
    public void PurchaseItem(string productId) {
        LoadingOverlay.Show();
        Unibiller.initiatePurchase(productId, string.Empty);
    }
    
    public int GetPurchaseHistory(PurchasableItem item) {
        return Unibiller.GetPurchaseCount(item);
    }
    
    public int GetPurchaseHistory(string productId) {
        return Unibiller.GetPurchaseCount(productId);
    }
    
    /// <summary>
    /// Checks the cached product list for any product with a purchase count above zero.
    /// </summary>
    public bool HasPurchased {
        get {
            foreach(PurchasableItem item in mProducts) {
                if(GetPurchaseHistory(item) > 0) {
                    return true;
                }
            }
            
            return false;
        }
    }
    
    private bool HasSentFlurryData {
        get {
            return PlayerPrefs.GetInt(HAS_SENT_FLURRY_DATA_KEY) == 1;
        }
        
        set {
            PlayerPrefs.SetInt(HAS_SENT_FLURRY_DATA_KEY, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
    
    /// <summary>
    /// Sends one event per recorded purchase, so a product bought 3 times produces 3 identical
    /// events tagged as historical data.
    /// </summary>
    private void SendFlurryData() {
        foreach(PurchasableItem item in mProducts) {
            for(int i = 0, max = GetPurchaseHistory(item); i < max; i++) {
                FlurryManager.Instance.LogEvent("Buy Coins Popup - Purchase Completed", "Product = " + item.Id, "Historical Data");
            }
        }
    }
}
