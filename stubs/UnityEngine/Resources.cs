// Stand-in for Unity's UnityEngine.Resources: hands out what the host registered; a missing sprite, texture, clip, text,
// material or animator controller is a blank placeholder named by its path (engine stand-in: a plain replacement that lets the game's code run headless)
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object found;
			if (Engine.resources.TryGetValue(path, out found) && found != null)
				return Engine.Fit(found, systemTypeInstance);
			Type type = systemTypeInstance;
			if (type == typeof(Object) && path.StartsWith("Animations/"))
				type = typeof(RuntimeAnimatorController);
			if (type == typeof(Texture))
				type = typeof(Texture2D);
			if (type != typeof(Sprite) && type != typeof(Texture2D) && type != typeof(AudioClip) && type != typeof(TextAsset)
				&& type != typeof(RuntimeAnimatorController) && type != typeof(Material))
				return null;
			string key = type.Name + ":" + path;
			if (!placeholders.TryGetValue(key, out found))
			{
				found = type == typeof(Texture2D) ? new Texture2D(2, 2) : (Object)Activator.CreateInstance(type);
				found.name = path;
				placeholders[key] = found;
			}
			return found;
		}

	}
}
