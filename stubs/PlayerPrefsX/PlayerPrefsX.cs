// Stand-in for the PlayerPrefsX helper (arrays in PlayerPrefs): a plain replacement that keeps each
// array as a JSON array in a PlayerPrefs string. A missing or unreadable key gives an empty array.
using System.Text.Json;
using UnityEngine;

public static class PlayerPrefsX
{
	public static bool SetIntArray(string key, int[] value)
	{
		return Set(key, value);
	}

	public static int[] GetIntArray(string key)
	{
		return Get<int>(key);
	}

	public static bool SetStringArray(string key, string[] value)
	{
		return Set(key, value);
	}

	public static string[] GetStringArray(string key)
	{
		return Get<string>(key);
	}

	public static bool SetBoolArray(string key, bool[] value)
	{
		return Set(key, value);
	}

	public static bool[] GetBoolArray(string key)
	{
		return Get<bool>(key);
	}

	static bool Set<T>(string key, T[] value)
	{
		PlayerPrefs.SetString(key, JsonSerializer.Serialize(value ?? new T[0]));
		return true;
	}

	static T[] Get<T>(string key)
	{
		string text = PlayerPrefs.GetString(key, "");
		if (text.Length > 0)
		{
			try
			{
				return JsonSerializer.Deserialize<T[]>(text) ?? new T[0];
			}
			catch (JsonException)
			{
			}
		}
		return new T[0];
	}
}
