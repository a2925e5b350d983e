// Stand-in for Unity's Input and KeyCode: keys the host presses (engine stand-in: a plain replacement that lets the game's code run headless)
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Menu = 319
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> queued = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

		internal static void Press(KeyCode key)
		{
			queued.Add(key);
		}

		internal static void BeginFrame()
		{
			down.Clear();
			down.UnionWith(queued);
			queued.Clear();
		}

		internal static void Clear()
		{
			queued.Clear();
			down.Clear();
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}

		public static bool GetKey(KeyCode key)
		{
			return down.Contains(key);
		}

	}
}
