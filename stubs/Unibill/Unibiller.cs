// Stand-in for the Unibill billing plugin (Unibiller, PurchasableItem, PurchaseEvent, UnibillState).
// A plain replacement that lets the game's code run headless: the store lists the products the host
// sets up as the project's inventory (the coin packs), every purchase ends cancelled (unpaid), and
// the virtual currency ledger is kept in PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public enum UnibillState
{
	SUCCESS,
	SUCCESS_WITH_ERRORS,
	CRITICAL_ERROR
}

public class PurchasableItem
{
	public PurchasableItem(string id, string localizedPriceString)
	{
		Id = id;
		this.localizedPriceString = localizedPriceString;
	}

	public string Id { get; private set; }
	public string localizedPriceString { get; private set; }
}

public class PurchaseEvent
{
	public PurchaseEvent(PurchasableItem purchasedItem)
	{
		PurchasedItem = purchasedItem;
	}

	public PurchasableItem PurchasedItem { get; private set; }
}

public static class Unibiller
{
	const string CURRENCY_KEY = "Unibill.currency.";
	static List<PurchasableItem> items;

	/// <summary>The store's products as the game's project sets them up (the host fills it).</summary>
	public static readonly List<PurchasableItem> Inventory = new List<PurchasableItem>();

	public static event Action<UnibillState> onBillerReady;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchasableItem> onPurchaseRefunded;
	public static event Action<bool> onTransactionsRestored;

	public static bool Initialised { get; private set; }

	public static PurchasableItem[] AllPurchasableItems
	{
		get { return Initialised ? items.ToArray() : new PurchasableItem[0]; }
	}

	// Builds the inventory (the store's product list), adds any runtime products, and reports ready.
	public static void Initialise(List<PurchasableItem> runtimeProducts)
	{
		items = new List<PurchasableItem>(Inventory);
		if (runtimeProducts != null)
		{
			items.AddRange(runtimeProducts);
		}
		Initialised = true;
		if (onBillerReady != null)
		{
			onBillerReady(UnibillState.SUCCESS);
		}
	}

	// The store's purchase sheet is closed unpaid: the purchase ends cancelled at once.
	public static void initiatePurchase(PurchasableItem item, string developerPayload = "")
	{
		if (item == null)
		{
			Debug.LogWarning("Unibiller: no such product");
			return;
		}
		if (onPurchaseCancelled != null)
		{
			onPurchaseCancelled(item);
		}
	}

	public static void initiatePurchase(string productId, string developerPayload = "")
	{
		initiatePurchase(GetPurchasableItemById(productId), developerPayload);
	}

	public static PurchasableItem GetPurchasableItemById(string id)
	{
		if (items != null)
		{
			foreach (PurchasableItem item in items)
			{
				if (item.Id == id)
				{
					return item;
				}
			}
		}
		return null;
	}

	// No purchase ever completes here, so no product has been bought.
	public static int GetPurchaseCount(PurchasableItem item)
	{
		return 0;
	}

	public static int GetPurchaseCount(string productId)
	{
		return 0;
	}

	public static decimal GetCurrencyBalance(string currencyId)
	{
		decimal balance;
		decimal.TryParse(PlayerPrefs.GetString(CURRENCY_KEY + currencyId), NumberStyles.Number, CultureInfo.InvariantCulture, out balance);
		return balance;
	}

	public static void CreditBalance(string currencyId, decimal amount)
	{
		SetBalance(currencyId, GetCurrencyBalance(currencyId) + amount);
	}

	// Takes the amount when the balance covers it; otherwise leaves the balance and returns false.
	public static bool DebitBalance(string currencyId, decimal amount)
	{
		decimal balance = GetCurrencyBalance(currencyId);
		if (balance < amount)
		{
			return false;
		}
		SetBalance(currencyId, balance - amount);
		return true;
	}

	static void SetBalance(string currencyId, decimal balance)
	{
		PlayerPrefs.SetString(CURRENCY_KEY + currencyId, balance.ToString(CultureInfo.InvariantCulture));
		PlayerPrefs.Save();
	}
}
