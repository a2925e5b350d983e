// Stand-in for Unity's UnityEngine.Debug (engine stand-in: a plain replacement that lets the game's code run headless)
using System;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild
		{
			get { return Engine.DevelopmentBuild; }
		}

		public static void Log(object message)
		{
			if (Engine.Log != null)
				Engine.Log(Convert.ToString(message));
		}

		public static void Log(object message, Object context)
		{
			Log(message);
		}

		public static void LogWarning(object message)
		{
			Log("Warning: " + message);
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogError(object message)
		{
			Error("Error: " + message);
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogException(Exception exception)
		{
			Error(exception.ToString());
		}

		static void Error(string text)
		{
			Console.Error.WriteLine(text);
			if (Engine.Log != null && Engine.Log != Engine.StderrLog)
				Engine.Log(text);
		}
	}
}
