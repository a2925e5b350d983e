namespace Host
{
	/// <summary>The level's board as a grid of letters with score and moves (filled with the level scene).</summary>
	public static class Board
	{
		public static string Show()
		{
			return "";
		}
	}
}
