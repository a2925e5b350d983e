/*
 * Holds the application name, version and id as static strings that any code can read or
 * overwrite.
 */
using UnityEngine;

public class GameInfo
{
	public static string AppName = "Dragon Kingdoms";
	public static string Version = "1.0.3";
	public static string AppId = "YOUR_APP_ID";
}
