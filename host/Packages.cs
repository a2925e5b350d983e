using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
	/// <summary>
	/// The level packages: the master package "MasterDK/MasterDK" that ships with the game, with one
	/// level for each kind of objective and a star gate partway; what the bucket's bundles hold (a
	/// newer master package and the event package). Their map pages are MapPages'.
	/// </summary>
	public static class Packages
	{
		public class Level
		{
			public string Name;
			public int[] StarGoals;
			public ObjectiveController.LevelRewardType Reward;

			public Level(string name, int one, int two, int three, ObjectiveController.LevelRewardType reward = ObjectiveController.LevelRewardType.DefaultReward)
			{
				Name = name;
				StarGoals = new[] { one, two, three };
				Reward = reward;
			}
		}

		public const string Master = "MasterDK";
		public const int MasterGateLevel = 8;
		public const int MasterGateStars = 10;

		/// <summary>The master package's levels in order (level 1 first), each a puzzle "MasterDK/Puzzles/Name".</summary>
		public static readonly Level[] MasterLevels =
		{
			new Level("Tutorial", 150, 300, 450),
			new Level("Score", 500, 1000, 1500),
			new Level("Gems", 300, 600, 900),
			new Level("Slime", 300, 600, 900),
			new Level("Fence", 300, 600, 900),
			new Level("Ice", 300, 600, 900),
			new Level("Crate", 300, 600, 900),
			new Level("Vault", 300, 600, 900),
			new Level("Fire", 300, 600, 900),
			new Level("Rescue", 300, 600, 900),
			new Level("Zombies", 300, 600, 900),
			new Level("Sniper", 300, 600, 900),
			new Level("Survive", 300, 600, 900),
			new Level("Boss", 1000, 2000, 3000),
			new Level("Grenade", 300, 600, 900),
			new Level("TimeLimit", 500, 1000, 1500),
			new Level("Specials", 1000, 2000, 3000),
			new Level("Bodyguard", 300, 600, 900),
			new Level("Coins", 100, 150, 200),
			new Level("Supplies", 100, 150, 200, ObjectiveController.LevelRewardType.HammerReward),
			new Level("Inferno", 300, 600, 900),
		};

		public const string Event = "EventDK";

		/// <summary>The event package that the stand-in bucket holds: four levels, four map pages, no gate.</summary>
		public static readonly Level[] EventLevels =
		{
			new Level("Event 1", 1000, 2000, 3000),
			new Level("Event 2", 1000, 2000, 3000),
			new Level("Event 3", 1000, 2000, 3000),
			new Level("Event 4", 1000, 2000, 3000),
		};

		public static void Register()
		{
			Build.Prefab(Master + "/" + Master, Package(Master, "Thu, 01 Jan 2015 00:00:00 GMT", "", MasterLevels, MasterGateLevel, MasterGateStars, MapPages.MasterPages));
			// What the bucket's bundles hold: a bundle's main asset is the package itself, which
			// Resources (as Unity's) doesn't hand out.
			Build.Prefab(Master + "/Bundle/" + Master, Package(Master, "Thu, 01 Jan 2015 00:00:00 GMT", "", MasterLevels, MasterGateLevel, MasterGateStars, MapPages.MasterPages).GetComponent<PuzzlePackage>());
			Build.Prefab(Event + "/" + Event, Package(Event, "Thu, 01 Jan 2015 00:00:00 GMT", "2099-12-31T00:00:00Z", EventLevels, 0, 0, MapPages.EventPages).GetComponent<PuzzlePackage>());
		}

		/// <summary>A PuzzlePackage prefab with its level list and one star gate.</summary>
		public static GameObject Package(string name, string version, string expiration, Level[] levels, int gateLevel, int gateStars, int mapPages)
		{
			GameObject go = Engine.CreatePrefab(name);
			PuzzlePackage package = go.AddComponent<PuzzlePackage>();
			package.version = version;
			package.expiration = expiration;
			package.icon = Resources.Load<Sprite>("Art/" + name + "_icon");
			package.numMapPages = mapPages;
			package.gates = gateLevel > 0 ? new[] { new PuzzleGateData { level = gateLevel, starsRequired = gateStars } } : new PuzzleGateData[0];
			package.PuzzleDataList = new PuzzleData[levels.Length];
			for (int i = 0; i < levels.Length; i++)
			{
				PuzzleData data = new PuzzleData(package);
				data.Level = i + 1;
				data.Name = levels[i].Name;
				data.StarGoals = levels[i].StarGoals;
				data.rewardType = levels[i].Reward;
				package.PuzzleDataList[i] = data;
			}
			return go;
		}
	}
}
