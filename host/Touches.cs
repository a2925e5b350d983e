namespace Host
{
	/// <summary>Touches on the board and the map, through the FingerGestures events (filled with those scenes).</summary>
	public static class Touches
	{
		public static string Swipe(int col, int row, string dir) { return "no board\n"; }
		public static string Tap(int col, int row) { return "no board\n"; }
		public static string Drag(float dx) { return "no map\n"; }
	}
}
