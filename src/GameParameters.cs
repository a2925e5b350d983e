/*
 * Keeps every tunable price, amount and probability as a string in one dictionary. Values are
 * layered at startup: built-in constants first, then any values saved in PlayerPrefs, then a
 * request to the web service. When the service responds successfully, its non-empty values replace
 * the current ones and all values are saved. On resume from pause, the refresh request is sent
 * again. Callers read values through typed getters that parse the stored string each time it is
 * read.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class GameParameters : SingletonMonoBehaviour<GameParameters>
{
	private const int AMOUNT_FOR_CURRENCY_PACK_1 = 20;
	private const int AMOUNT_FOR_CURRENCY_PACK_2 = 110;
	private const int AMOUNT_FOR_CURRENCY_PACK_3 = 230;
	private const int AMOUNT_FOR_CURRENCY_PACK_4 = 600;
	
	private const int SAVINGS_FOR_CURRENCY_PACK_1 = 0;
	private const int SAVINGS_FOR_CURRENCY_PACK_2 = 10;
	private const int SAVINGS_FOR_CURRENCY_PACK_3 = 15;
	private const int SAVINGS_FOR_CURRENCY_PACK_4 = 20;
	
	private const int COST_FOR_EXTRA_LIVES = 20;
	private const int COST_FOR_EXTRA_MOVES = 15;
	private const int COST_FOR_EXTRA_TIME = 15;
	private const int COST_FOR_CLEAR_FIRE = 15;
	
	private const int COST_FOR_CAPACITY_UPGRADE = 50;
	private const int COST_FOR_LEVEL_GATE = 50;
	
	private const int COST_FOR_HAMMER_POWERUP = 5;
	private const int COST_FOR_GRENADE_POWERUP = 10;
	private const int COST_FOR_BODYGUARD_POWERUP = 15;
	
	private const int FREE_AMOUNT_FOR_EXTRA_MOVES = 2;
	private const int FREE_AMOUNT_FOR_EXTRA_TIME = 15;
	private const float FREE_AMOUNT_FOR_CLEAR_FIRE = 0.5f;
	
	private const int PAID_AMOUNT_FOR_EXTRA_MOVES = 5;
	private const int PAID_AMOUNT_FOR_EXTRA_TIME = 30;
	private const float PAID_AMOUNT_FOR_CLEAR_FIRE = 1.0f;
	
	/// <summary>
	/// The five defaults add up to 1.0 (0 + 0.939 + 0.05 + 0.01 + 0.001).
	/// </summary>
	private const float COIN_REWARD_PROBABILITY_1 = 0f;
	private const float COIN_REWARD_PROBABILITY_2 = 0.939f;
	private const float COIN_REWARD_PROBABILITY_3 = 0.05f;
	private const float COIN_REWARD_PROBABILITY_4 = 0.01f;
	private const float COIN_REWARD_PROBABILITY_5 = 0.001f;
	
	/// <summary>
	/// Prepended to the key name to build each PlayerPrefs key, for example
	/// "GAMEPARAM_CostForExtraLives".
	/// </summary>
	private const string PREFIX = "GAMEPARAM_";
	
	/// <summary>
	/// Load, Save and Refresh loop over the integers from 0 to Max - 1 and cast each one to a key.
	/// The members therefore need to keep their default sequential values, with Max as the final
	/// sentinel, which has no stored value.
	/// </summary>
	public enum Key
	{
		AmountForCurrencyPack1,
		AmountForCurrencyPack2,
		AmountForCurrencyPack3,
		AmountForCurrencyPack4,
		
		SavingsForCurrencyPack1,
		SavingsForCurrencyPack2,
		SavingsForCurrencyPack3,
		SavingsForCurrencyPack4,
		
		CostForExtraLives,
		CostForExtraMoves,
		CostForExtraTime,
		CostForClearFire,
		
		CostForCapacityUpgrade,
		CostForLevelGate,
		
		CostForHammerPowerup,
		CostForGrenadePowerup,
		CostForBodyguardPowerup,
		
		FreeAmountForExtraMoves,
		FreeAmountForExtraTime,
		FreeAmountForClearFire,
		
		PaidAmountForExtraMoves,
		PaidAmountForExtraTime,
		PaidAmountForClearFire,
		
		CoinRewardProbability1,
		CoinRewardProbability2,
		CoinRewardProbability3,
		CoinRewardProbability4,
		CoinRewardProbability5,
		
		Max
	}
	
	/// <summary>
	/// Holds every key from the moment SetDefaults runs. Save and the getters depend on this,
	/// because any missing key makes the indexer throw.
	/// </summary>
	private Dictionary<Key,string> dict = new Dictionary<Key,string>();
	
	/// <summary>
	/// The order sets which source wins: saved values override defaults. The remote refresh
	/// completes later, through its callback, and its values override both.
	/// </summary>
	protected override void Init()
	{
		SetDefaults();
		
		Load();
		
		Refresh();
	}
	
	/// <summary>
	/// Runs the refresh only on resume, not when the application is paused.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (! paused)
		{
			Refresh();
		}
	}
	
	/// <summary>
	/// Nothing happens without a network connection, and nothing is saved when the request fails,
	/// so the defaults and earlier values stay in effect.
	/// </summary>
	void Refresh()
	{
		if (SingletonMonoBehaviour<WebServiceManager>.Instance.HasValidNetworkConnection(false))
		{
			SingletonMonoBehaviour<WebServiceManager>.Instance.SendRequest(
				"Client",
				"GetUpdatedDicts",
				new GetUpdatedDictsData(),
				new WebServiceManager.RequestCallbackDelegate(
					delegate(bool success, WebServiceResponse data) {
						if (success)
						{
							for (int i = 0; i < (int)GameParameters.Key.Max; i++)
							{
								GameParameters.Key key = (GameParameters.Key)i;
								// Reads the value at response.content.tables.GameParameterDict,
								// under the key's enum name, for example "CostForHammerPowerup".
								string value = data["response"]["content"]["tables"]["GameParameterDict"][key.ToString()].StringValue;
								// An empty or missing value keeps the current entry instead of
								// clearing it.
								if (! string.IsNullOrEmpty(value))
								{
									dict[key] = value;
								}
							}
							
							Save();
						}
					}
				)
			);
		}
	}
	
	/// <summary>
	/// Uses Add, so a second call on the same dictionary throws on the duplicate key. Float values
	/// are written in invariant culture, for example "0.5", so GetFloatValue's invariant parse can
	/// read them back on any device locale.
	/// </summary>
	private void SetDefaults()
	{
		dict.Add(Key.AmountForCurrencyPack1, AMOUNT_FOR_CURRENCY_PACK_1.ToString());
		dict.Add(Key.AmountForCurrencyPack2, AMOUNT_FOR_CURRENCY_PACK_2.ToString());
		dict.Add(Key.AmountForCurrencyPack3, AMOUNT_FOR_CURRENCY_PACK_3.ToString());
		dict.Add(Key.AmountForCurrencyPack4, AMOUNT_FOR_CURRENCY_PACK_4.ToString());
		
		dict.Add(Key.SavingsForCurrencyPack1, SAVINGS_FOR_CURRENCY_PACK_1.ToString());
		dict.Add(Key.SavingsForCurrencyPack2, SAVINGS_FOR_CURRENCY_PACK_2.ToString());
		dict.Add(Key.SavingsForCurrencyPack3, SAVINGS_FOR_CURRENCY_PACK_3.ToString());
		dict.Add(Key.SavingsForCurrencyPack4, SAVINGS_FOR_CURRENCY_PACK_4.ToString());
		
		dict.Add(Key.CostForExtraLives, COST_FOR_EXTRA_LIVES.ToString());
		dict.Add(Key.CostForExtraMoves, COST_FOR_EXTRA_MOVES.ToString());
		dict.Add(Key.CostForExtraTime, COST_FOR_EXTRA_TIME.ToString());
		dict.Add(Key.CostForClearFire, COST_FOR_CLEAR_FIRE.ToString());
		
		dict.Add(Key.CostForCapacityUpgrade, COST_FOR_CAPACITY_UPGRADE.ToString());
		dict.Add(Key.CostForLevelGate, COST_FOR_LEVEL_GATE.ToString());
		
		dict.Add(Key.CostForHammerPowerup, COST_FOR_HAMMER_POWERUP.ToString());
		dict.Add(Key.CostForGrenadePowerup, COST_FOR_GRENADE_POWERUP.ToString());
		dict.Add(Key.CostForBodyguardPowerup, COST_FOR_BODYGUARD_POWERUP.ToString());
		
		dict.Add(Key.FreeAmountForExtraMoves, FREE_AMOUNT_FOR_EXTRA_MOVES.ToString());
		dict.Add(Key.FreeAmountForExtraTime, FREE_AMOUNT_FOR_EXTRA_TIME.ToString());
		dict.Add(Key.FreeAmountForClearFire, FREE_AMOUNT_FOR_CLEAR_FIRE.ToString(CultureInfo.InvariantCulture));
		
		dict.Add(Key.PaidAmountForExtraMoves, PAID_AMOUNT_FOR_EXTRA_MOVES.ToString());
		dict.Add(Key.PaidAmountForExtraTime, PAID_AMOUNT_FOR_EXTRA_TIME.ToString());
		dict.Add(Key.PaidAmountForClearFire, PAID_AMOUNT_FOR_CLEAR_FIRE.ToString(CultureInfo.InvariantCulture));
		
		dict.Add(Key.CoinRewardProbability1, COIN_REWARD_PROBABILITY_1.ToString(CultureInfo.InvariantCulture));
		dict.Add(Key.CoinRewardProbability2, COIN_REWARD_PROBABILITY_2.ToString(CultureInfo.InvariantCulture));
		dict.Add(Key.CoinRewardProbability3, COIN_REWARD_PROBABILITY_3.ToString(CultureInfo.InvariantCulture));
		dict.Add(Key.CoinRewardProbability4, COIN_REWARD_PROBABILITY_4.ToString(CultureInfo.InvariantCulture));
		dict.Add(Key.CoinRewardProbability5, COIN_REWARD_PROBABILITY_5.ToString(CultureInfo.InvariantCulture));
	}
	
	/// <summary>
	/// A missing preference comes back as the empty fallback and is skipped, so that key keeps its
	/// default.
	/// </summary>
	private void Load()
	{
		for (int i = 0; i < (int)Key.Max; i++)
		{
			Key key = (Key)i;
			string value = PlayerPrefs.GetString(PREFIX + key.ToString(), string.Empty);
			if (! string.IsNullOrEmpty(value))
			{
				dict[key] = value;
			}
		}
	}
	
	/// <summary>
	/// Writes every key, including keys that still hold defaults, and then flushes PlayerPrefs to
	/// disk.
	/// </summary>
	private void Save()
	{
		for (int i = 0; i < (int)Key.Max; i++)
		{
			Key key = (Key)i;
			string value = dict[key];
			PlayerPrefs.SetString(PREFIX + key.ToString(), value);
		}
		PlayerPrefs.Save();
	}
	
	public string GetStringValue(Key key)
	{
		
		return dict[key];
	}
	
	/// <summary>
	/// Parses the stored value on every call. A non-integer value such as "0.5" throws a
	/// FormatException.
	/// </summary>
	public int GetIntValue(Key key)
	{
		return int.Parse(dict[key]);
	}
	
	/// <summary>
	/// Parses with invariant culture, so "0.939" reads the same on a device that uses a comma as
	/// the decimal separator.
	/// </summary>
	public float GetFloatValue(Key key)
	{
		return float.Parse(dict[key], CultureInfo.InvariantCulture);
	}
	
	public class GetUpdatedDictsData : RequestData
	{
		/// <summary>
		/// Adds nothing, so the request carries only what the RequestData base supplies.
		/// </summary>
		protected override void PrepareData()
		{
		}
	}
}
