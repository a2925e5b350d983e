// Stand-in for Unity's UnityEngine.PlayerPrefs: kept in <data folder>/PlayerPrefs.json, written on every change
// (engine stand-in: a plain replacement that lets the game's code run headless)
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store store;
		static string loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Engine.DataPath, "PlayerPrefs.json"); }
		}

		static Store Data
		{
			get
			{
				if (store == null || loadedFrom != Engine.DataPath)
					Reload();
				return store;
			}
		}

		internal static void Reload()
		{
			store = null;
			loadedFrom = Engine.DataPath;
			try
			{
				if (File.Exists(FilePath))
					store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath));
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("PlayerPrefs: " + e.Message);
			}
			if (store == null)
				store = new Store();
		}

		static void Write()
		{
			Directory.CreateDirectory(Engine.DataPath);
			string temp = FilePath + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(store));
			File.Move(temp, FilePath, true);
		}

		static void Remove(string key)
		{
			Data.ints.Remove(key);
			Data.floats.Remove(key);
			Data.strings.Remove(key);
		}

		public static void SetInt(string key, int value)
		{
			Remove(key);
			Data.ints[key] = value;
			Write();
		}

		public static void SetFloat(string key, float value)
		{
			Remove(key);
			Data.floats[key] = value;
			Write();
		}

		public static void SetString(string key, string value)
		{
			Remove(key);
			Data.strings[key] = value ?? "";
			Write();
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			int v;
			return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			float v;
			return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string v;
			return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Remove(key);
			Write();
		}

		public static void DeleteAll()
		{
			store = new Store();
			Write();
		}

		public static void Save()
		{
			Write();
		}
	}
}
