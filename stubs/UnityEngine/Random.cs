// Stand-in for Unity's UnityEngine.Random (engine stand-in: a plain replacement that lets the game's code run headless)
namespace UnityEngine
{
	public static class Random
	{
		static int seedValue = System.Environment.TickCount;
		static System.Random rng = new System.Random(seedValue);

		public static int seed
		{
			get { return seedValue; }
			set
			{
				seedValue = value;
				rng = new System.Random(value);
			}
		}

		// max is exclusive
		public static int Range(int min, int max)
		{
			return max <= min ? min : rng.Next(min, max);
		}

		// max is inclusive
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		public static float value
		{
			get { return (float)(rng.Next(0, 16777217) / 16777216.0); }
		}
	}
}
