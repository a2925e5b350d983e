// Stand-in for Unity's Application, Screen and SystemInfo (engine stand-in: a plain replacement that lets the game's code run headless)
using System;
using System.IO;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Application
	{
		public static bool isPlaying
		{
			get { return true; }
		}

		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static string persistentDataPath
		{
			get { return Folder("persistent"); }
		}

		public static string temporaryCachePath
		{
			get { return Folder("cache"); }
		}

		public static string dataPath
		{
			get { return Folder("data"); }
		}

		static string Folder(string name)
		{
			string path = Path.Combine(Engine.DataPath, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static string loadedLevelName
		{
			get { return Engine.CurrentScene; }
		}

		public static void LoadLevel(string name)
		{
			Engine.Load(name, false);
		}

		public static void LoadLevelAdditive(string name)
		{
			Engine.Load(name, true);
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			return Engine.LoadAsync(name, false);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			return Engine.LoadAsync(name, true);
		}

		public static void Quit()
		{
			Engine.Quit();
		}

		public static void OpenURL(string url)
		{
			Engine.OpenedUrls.Add(url);
		}
	}

	public static class Screen
	{
		public static int width
		{
			get { return Engine.ScreenWidth; }
		}

		public static int height
		{
			get { return Engine.ScreenHeight; }
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel
		{
			get { return "Headless"; }
		}

		public static string operatingSystem
		{
			get { return Environment.OSVersion.ToString(); }
		}

		// A stable id, kept in the data folder (PlayerPrefs.DeleteAll leaves it, as a device's id stays).
		public static string deviceUniqueIdentifier
		{
			get
			{
				Directory.CreateDirectory(Engine.DataPath);
				string path = Path.Combine(Engine.DataPath, "device-id");
				if (File.Exists(path))
					return File.ReadAllText(path).Trim();
				string id = Guid.NewGuid().ToString("N");
				File.WriteAllText(path, id);
				return id;
			}
		}
	}
}
