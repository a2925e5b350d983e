using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Host;
using UnityEngine.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// A run of the game as the host plays it, in a fresh data folder: the commands a user types,
	/// and what `show` answers.
	/// </summary>
	public sealed class Play : IDisposable
	{
		public readonly Session Session = new Session();
		public readonly string DataPath;
		readonly bool ownsData;
		readonly CultureInfo culture = CultureInfo.CurrentCulture;

		/// <summary>
		/// A run in a new data folder, or in the folder of an earlier run (which its caller deletes); on a device
		/// set to the named culture, as the host started under that locale.
		/// </summary>
		public Play(bool developmentBuild = false, string dataPath = null, string serverUrl = null, string culture = null)
		{
			if (culture != null)
			{
				CultureInfo.CurrentCulture = new CultureInfo(culture);
			}
			Session.ServerUrl = serverUrl;
			ownsData = dataPath == null;
			DataPath = dataPath ?? NewDataPath();
			NewProcessStatics();
			Engine.DataPath = DataPath;
			Engine.DevelopmentBuild = developmentBuild;
			Session.Start();
		}

		public static string NewDataPath()
		{
			return Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		}

		/// <summary>Runs each command as typed at the host, and returns what `show` then answers.</summary>
		public string Do(params string[] commands)
		{
			StringBuilder output = new StringBuilder();
			foreach (string command in commands)
			{
				output.Append(Session.Execute(command));
			}
			Assert.DoesNotContain("error:", output.ToString());
			Assert.DoesNotContain("no button", output.ToString());
			NoErrors();
			return Session.Show();
		}

		/// <summary>Fails on an exception that the game threw and the engine stand-in logged, as Unity's console would show it.</summary>
		public static void NoErrors()
		{
			Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors));
		}

		/// <summary>The names of the buttons that `show` lists.</summary>
		public static string[] Buttons(string shown)
		{
			foreach (string line in shown.Split('\n'))
			{
				if (line.StartsWith("buttons: "))
				{
					return line.Substring(9).Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
				}
			}
			return new string[0];
		}

		/// <summary>Waits until the screen shows the text, or fails after the given game seconds.</summary>
		public string WaitFor(string text, float seconds = 10f)
		{
			for (float t = 0; t < seconds; t += Engine.FixedStep)
			{
				string shown = Session.Show();
				if (shown.Contains(text))
				{
					NoErrors();
					return shown;
				}
				Engine.Step();
			}
			NoErrors();
			string last = Session.Show();
			Assert.Contains(text, last);
			return last;
		}

		/// <summary>Starts the game and plays on to the world map.</summary>
		public string ToMap()
		{
			WaitFor("Play");
			Do("click Play");
			WaitFor("map x:");
			return Do("wait 1");
		}

		/// <summary>What the game-server stand-in keeps, as text.</summary>
		public string ServerState()
		{
			string path = Path.Combine(DataPath, "server", "game-server.json");
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}

		/// <summary>The static fields of the game, the host and the stand-ins as a new process holds them, read before the first run.</summary>
		static readonly Dictionary<FieldInfo, object> FirstStatics = ReadStatics();

		static Dictionary<FieldInfo, object> ReadStatics()
		{
			Dictionary<FieldInfo, object> values = new Dictionary<FieldInfo, object>();
			foreach (Assembly assembly in new[] { typeof(SaveData).Assembly, typeof(Engine).Assembly, typeof(Session).Assembly })
			{
				foreach (Type type in assembly.GetTypes())
				{
					if (type.ContainsGenericParameters)
					{
						continue;
					}
					foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!field.IsLiteral)
						{
							values[field] = field.GetValue(null);
						}
					}
				}
			}
			return values;
		}

		/// <summary>
		/// The statics live on between runs in one process: the run before ends (its objects are destroyed), and each
		/// field takes back the value a new process starts with, a collection emptied.
		/// </summary>
		static void NewProcessStatics()
		{
			Engine.Reset();
			foreach (KeyValuePair<FieldInfo, object> first in FirstStatics)
			{
				if (first.Value != null && first.Value.GetType().Namespace == "System.Collections.Generic")
				{
					first.Value.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(first.Value, null);
				}
				if (!first.Key.IsInitOnly)
				{
					first.Key.SetValue(null, first.Value);
				}
			}
		}

		public void Dispose()
		{
			CultureInfo.CurrentCulture = culture;
			Session.Stop();
			if (ownsData)
			{
				Delete(DataPath);
			}
			NoErrors();
		}

		public static void Delete(string dataPath)
		{
			try { Directory.Delete(dataPath, true); } catch (IOException) { }
		}
	}
}
