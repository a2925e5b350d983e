/*
 * Maps the three power-up types to their display text, price, sprite, default capacity, in-app
 * product id, gameplay id and colour. Each lookup is a chain of conditionals, and any unmatched
 * input gives an empty string, zero or an undefined type value. Prices come from GameParameters,
 * so remote values can override them.
 */
using UnityEngine;
using System.Collections.Generic;

public class PowerUps 
{
	// Cost of each powerup in the store
	public const int COST_GAME_HAMMER = 5;
	public const int COST_GAME_GRENADE = 10;
	public const int COST_GAME_REINFORCE = 15;

	// The minimum level required to access each powerup
	public const int LEVEL_REQ_HAMMER = 12;
	public const int LEVEL_REQ_GRENADE = 15;
	public const int LEVEL_REQ_REINFORCE = 18;

	// The minimum level required to recieve each power distributed as a reward
	public const int LEVEL_DROP_HAMMER = 14;
	public const int LEVEL_DROP_GRENADE = 17;
	public const int LEVEL_DROP_REINFORCE = 18;
	
	// Gameplay IDs
	public const string GAME_HAMMER = "pu_game_hammer";
	public const string GAME_GRENADE = "pu_game_grenade";
	public const string GAME_REINFORCE = "pu_game_reinforce";

	// IAP Product IDs
	public const string IAP_GAME_HAMMER = "com.renvilia.ZombieMadness.PowerupGameHammer";
	public const string IAP_GAME_GRENADE = "com.renvilia.ZombieMadness.PowerupGameGrenade";
	public const string IAP_GAME_REINFORCE = "com.renvilia.ZombieMadness.PowerupGameReinforce";

	// Powerup Gameplay Sprites
	public const string SPRITE_HAMMER = "pu_sniper";
	public const string SPRITE_GRENADE = "pu_grenade";
	public const string SPRITE_REINFORCE = "pu_asurvivor";
	
	public enum Type
	{
		GameHammer,
		GameGrenade,
		GameReinforce,
		
	}

	private static Dictionary<string, int> defaultMaxInventory;	
	private static Dictionary<string, int> maxInventory;

	// Populate in-store table with pretty texts
	public static string TitleForPowerup(PowerUps.Type type)
	{
		// Text comes from M3GameData.Main, so that object must exist before the call. Any other
		// type gives an empty string.
		return type == PowerUps.Type.GameHammer ? M3GameData.Main.powerupHammerTitle : (type == PowerUps.Type.GameGrenade ? M3GameData.Main.powerupGrenadeTitle : (type == PowerUps.Type.GameReinforce ? M3GameData.Main.powerupBodyguardTitle : string.Empty));
	}
	public static string DescriptionForPowerup(PowerUps.Type type)
	{
		return type == PowerUps.Type.GameHammer ? M3GameData.Main.powerupHammerDescription : (type == PowerUps.Type.GameGrenade ? M3GameData.Main.powerupGrenadeDescription : (type == PowerUps.Type.GameReinforce ? M3GameData.Main.powerupBodyguardDescription : string.Empty));
	}
	public static int CostForPowerup(PowerUps.Type type)
	{
		// Reads the price from GameParameters instead of the COST_GAME constants, although the
		// parameter defaults of 5, 10 and 15 match them. Reinforce uses the Bodyguard key, and any
		// other type costs 0.
		return type == PowerUps.Type.GameHammer ? SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.CostForHammerPowerup) : (type == PowerUps.Type.GameGrenade ? SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.CostForGrenadePowerup) : (type == PowerUps.Type.GameReinforce ? SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.CostForBodyguardPowerup) : 0));
	}
	// Populate Inventory and Gameplay Sprites
	public static string SpriteForPowerup(PowerUps.Type type)
	{
		return type == PowerUps.Type.GameHammer ? SPRITE_HAMMER : type == PowerUps.Type.GameGrenade ? SPRITE_GRENADE : type == PowerUps.Type.GameReinforce ? SPRITE_REINFORCE : string.Empty;
	}
	
	public static int DefaultCapacityForPowerupID(string id)
	{
		// Hammer holds 6, grenade holds 4 and reinforce holds 2. Any other id gives 0.
		return id == PowerUps.GAME_HAMMER ? 6 : (id == PowerUps.GAME_GRENADE ? 4 : (id == PowerUps.GAME_REINFORCE ? 2 : 0));
	}
	
	public static PowerUps.Type ProductToType(string product)
	{
		// An unknown product id gives (Type)(-1), which is not a defined member, so callers need
		// to check the result before using it as a real type.
		return product == IAP_GAME_HAMMER ? Type.GameHammer : product == IAP_GAME_GRENADE ? Type.GameGrenade : product == IAP_GAME_REINFORCE ? Type.GameReinforce : ((Type)(-1));
	}

	public static string TypeToProduct(PowerUps.Type type)
	{
		return type == PowerUps.Type.GameHammer ? IAP_GAME_HAMMER : (type == PowerUps.Type.GameGrenade ? IAP_GAME_GRENADE : (type == PowerUps.Type.GameReinforce ? IAP_GAME_REINFORCE : string.Empty));
	}
	
	public static string TypeToID(PowerUps.Type type)
	{
		return type == PowerUps.Type.GameHammer ? GAME_HAMMER : type == PowerUps.Type.GameGrenade ? GAME_GRENADE : type == PowerUps.Type.GameReinforce ? GAME_REINFORCE : string.Empty;
	}

	public static int GetPowerUpQuantity(PowerUps.Type type)
	{
		// Returns 1 for every type.
		return 1;
	}

	public static string GetPowerUpColor(PowerUps.Type type)
	{
		// Returns a colour name as text, for example "purple" for the grenade. Any other type
		// gives an empty string.
		return type == PowerUps.Type.GameHammer ? "yellow" : type == PowerUps.Type.GameGrenade ? "purple" : type == PowerUps.Type.GameReinforce ? "green" : string.Empty;
	}
}
