/*
 * Static holders shared across the game for Facebook friends, profile fields and the player's
 * picture.
 */
using System.Collections.Generic;
using UnityEngine;

public class FacebookData
{
	public static List<object> 		FB_friends = null;
	public static Dictionary<string, string> FB_profile;
	public static Texture2D			FB_playerTexture;
}
