// Stand-in for Unity's UnityEngine.Time (engine stand-in: a plain replacement that lets the game's code run headless)
using UnityEngine.Hosting;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime
		{
			get { return Engine.FixedStep * Engine.timeScale; }
		}

		public static float unscaledDeltaTime
		{
			get { return Engine.FixedStep; }
		}

		public static float time
		{
			get { return (float)Engine.time; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)Engine.unscaledTime; }
		}

		public static int frameCount
		{
			get { return Engine.frameCount; }
		}

		public static float timeScale
		{
			get { return Engine.timeScale; }
			set { Engine.timeScale = value < 0f ? 0f : value; }
		}
	}
}
