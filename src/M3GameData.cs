/*
 * Holds the texts for level-goal sticker titles, the sticker art paths and the powerup titles and
 * descriptions as serialized fields. Main loads the saved M3GameData resource, so callers see the
 * asset's serialized values. The field initializers here are only the defaults for a new asset.
 */
using UnityEngine;

public class M3GameData : MonoBehaviour {
	
	// Menu Sticker Titles
	
	public string stickerTitleBoss = "Kill the Boss!";
	
	public string stickerTitleTime = "Time Limit!";
	
	public string stickerTitleScavenge = "Scavenge!";
	
	public string stickerTitleClearSlime = "Clean Slime!";
	
	public string stickerTitleClearBrick = "Clean Slime!";
	
	public string stickerTitleClearFence = "Clean Slime!";
	
	public string stickerTitleClearCrate = "Clean Slime!";
	
	public string stickerTitleClearVault = "Clean Slime!";
	
	public string stickerTitleClearFire = "Put out the Fire!";
	
	public string stickerTitleClearIce = "Put out the Fire!";
	
	public string stickerTitleScore = "Score Points!";
	
	public string stickerTitleKill = "Kill Zombies!";
	
	public string stickerTitleRescue = "Rescue!";
	
	public string stickerTitleProtect = "Protect!";
	
	/// <summary>
	/// The sticker art fields pair with the title fields above by goal name, so a new goal needs
	/// both a title and an art entry.
	/// </summary>
	public string stickerArtBoss = "Stickers/boss";
	
	public string stickerArtTime = "Stickers/time";
	
	public string stickerArtScavenge = "Stickers/scavenge";
	
	public string stickerArtClearSlime = "Stickers/clean";
	
	public string stickerArtClearBrick =   "Stickers/clean";
	
	public string stickerArtClearFence =  "Stickers/clean";
	
	public string stickerArtClearCrate =  "Stickers/clean";
	
	public string stickerArtClearVault =  "Stickers/clean";
	
	public string stickerArtClearFire = "Stickers/fire";
	
	public string stickerArtClearIce = "Stickers/fire";
	
	public string stickerArtScore = "Stickers/score";
	
	public string stickerArtKill = "Stickers/kill";
	
	public string stickerArtRescue = "Stickers/rescue";
	
	public string stickerArtProtect = "Stickers/protect";
	
	/// <summary>
	/// The powerup fields pair by name: each of Hammer, Grenade and Bodyguard has a title and a
	/// description.
	/// </summary>
	public string powerupHammerTitle = "Sniper Shot";

	public string powerupGrenadeTitle = "Grenade";

	public string powerupBodyguardTitle = "Bodyguard";

	public string powerupHammerDescription = "Pick any tile on the board to clear it.";

	public string powerupGrenadeDescription = "Upgrades a tile into a Grenade.";

	public string powerupBodyguardDescription = "Deploys a bodyguard to shoot zombies!";
	
	/// <summary>
	/// Calls Resources.Load on every access and returns null if no resource by that name holds this
	/// component.
	/// </summary>
	public static M3GameData Main {
		get {
			return Resources.Load<M3GameData>("M3GameData");
		}
	}
}
