// Stand-in for Unity's UnityEngine.AssetBundle in its plainest form: a bundle file is UTF-8 text, the line "AssetBundle",
// then one registered resource path a line, the first being the main asset (engine stand-in: a plain replacement that lets the game's code run headless)
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		readonly List<string> paths = new List<string>();

		public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
		{
			if (binary == null)
				return null;
			string[] lines = Encoding.UTF8.GetString(binary).Replace("\r", "").Split('\n');
			if (lines.Length == 0 || lines[0].Trim() != "AssetBundle")
			{
				Debug.LogError("AssetBundle: the data is not an asset bundle");
				return null;
			}
			AssetBundle bundle = new AssetBundle();
			for (int i = 1; i < lines.Length; i++)
				if (lines[i].Trim() != "")
					bundle.paths.Add(lines[i].Trim());
			return bundle;
		}

		public Object mainAsset
		{
			get { return paths.Count == 0 ? null : Find(paths[0], typeof(Object)); }
		}

		public Object Load(string name)
		{
			return Load(name, typeof(Object));
		}

		public Object Load(string name, Type type)
		{
			foreach (string path in paths)
				if (path == name || path.EndsWith("/" + name))
					return Find(path, type);
			return null;
		}

		static Object Find(string path, Type type)
		{
			Object asset;
			return Engine.resources.TryGetValue(path, out asset) ? Engine.Fit(asset, type) : null;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			paths.Clear();
		}
	}
}
