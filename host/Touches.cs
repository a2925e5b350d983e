using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
	/// <summary>Touches on the board and the map, through the FingerGestures events.</summary>
	public static class Touches
	{
		/// <summary>A finger down on the board's tile, moved 80 pixels toward DIR, then up, a frame between steps.</summary>
		public static string Swipe(int col, int row, string dir)
		{
			int d = System.Array.IndexOf(new[] { "up", "down", "left", "right" }, dir);
			if (d < 0)
			{
				return "direction: up, down, left or right\n";
			}
			Vector2[] moves = { Vector2.up, -Vector2.up, -Vector2.right, Vector2.right };
			return Touch(col, row, moves[d] * 80f);
		}

		/// <summary>A finger down on the board's tile and up again (the sniper shot or bodyguard picks it).</summary>
		public static string Tap(int col, int row)
		{
			return Touch(col, row, Vector2.zero);
		}

		static string Touch(int col, int row, Vector2 move)
		{
			M3Slot slot = Board.SlotAt(col, row);
			if (slot == null || M3Input.Main == null || M3Camera.Main == null)
			{
				return "no tile at " + col + " " + row + "\n";
			}
			GameObject input = M3Input.Main.gameObject;
			Vector2 at = M3Camera.Main.camera.WorldToScreenPoint(slot.transform.position);
			FingerGestures.Finger finger = FingerGesturesInput.FingerDown(at, "OnDetectFingerDown", input);
			Engine.Step();
			if (move != Vector2.zero)
			{
				FingerGesturesInput.FingerMove(finger, at + move, "OnDetectFingerMove", input);
				Engine.Step();
			}
			FingerGesturesInput.FingerUp(finger, "OnDetectFingerUp", input);
			Engine.Step();
			return "";
		}
		public static string Drag(float dx) { return Overworld.Drag(dx); }
	}
}
