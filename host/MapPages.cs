using System;
using UnityEngine;
using UnityEngine.Hosting;
using static Host.Build;

namespace Host
{
	/// <summary>
	/// The map's prefabs: the node parts ("UI/LevelNode/Node", "Rating", "Boss") and each package's
	/// map pages "&lt;package&gt;/Map/Pages/Map &lt;i&gt;" (the master's bundle keeps its own under
	/// "MasterDK/Bundle/Map/Pages/"). A page is 640 wide. The map scrolls from page 1 to page
	/// numMapPages - 2 (WorldMap's edges), so the nodes fill those pages and the last two pages are
	/// scenery; a map needs four pages or more (with three, its one resting place is never met).
	/// </summary>
	public static class MapPages
	{
		public const int MasterPages = 5;
		public const int EventPages = 4;

		public static void Register()
		{
			Prefab("UI/LevelNode/Node", NodePrefab());
			Prefab("UI/LevelNode/Rating", RatingPrefab());
			Prefab("UI/LevelNode/Boss", BossPrefab());
			// The master package as it ships and as the bucket's bundle holds it, each with its own pages.
			RegisterPages(Resources.Load<PuzzlePackage>("MasterDK/MasterDK"), "MasterDK");
			RegisterPages(Resources.Load<PuzzlePackage>("MasterDK/Bundle/MasterDK"), "MasterDK/Bundle");
			RegisterPages(Resources.Load<PuzzlePackage>("EventDK/EventDK"), "EventDK");
		}

		/// <summary>The node's sprite: an animator that is also its button (MapNode points it at the node) and the number label.</summary>
		static GameObject NodePrefab()
		{
			GameObject go = Engine.CreatePrefab("Node");
			GameObject button = Button("Node", go, null, "OnTapLocation");
			button.AddComponent<Animator>();
			Label("Number", button);
			return go;
		}

		static GameObject RatingPrefab()
		{
			GameObject go = Engine.CreatePrefab("Rating");
			for (int i = 1; i <= 3; i++)
			{
				Go(i + " Star", go).AddComponent<UISprite>().spriteName = "star";
			}
			return go;
		}

		static GameObject BossPrefab()
		{
			GameObject go = Engine.CreatePrefab("Boss");
			go.AddComponent<SpriteRenderer>();
			go.AddComponent<AEAnimator>();
			return go;
		}

		/// <summary>The package's pages under "folder/Map/Pages/Map i", each its board (a chapter texture at the page's offset) holding the node map.</summary>
		static void RegisterPages(PuzzlePackage package, string folder)
		{
			if (package == null)
			{
				return;
			}
			int pages = package.numMapPages;
			int levels = package.PuzzleDataList.Length;
			int perPage = (levels + pages - 2) / (pages - 2);
			for (int page = 0; page < pages; page++)
			{
				GameObject go = Engine.CreatePrefab("Map " + page);
				MapPage mapPage = go.AddComponent<MapPage>();
				mapPage.mapID = page + 1;
				mapPage.package = package;
				mapPage.mapAnimationNames = new string[0];
				GameObject board = Go("Board", go);
				board.AddComponent<UITexture>();
				GameObject nodemap = Go("Nodemap", board);
				nodemap.AddComponent<MapNodemap>();
				int last = Math.Min(levels + 1, (page + 1) * perPage);
				for (int level = page * perPage + 1; level <= last; level++)
				{
					Node(nodemap, package, level, level - 1 - page * perPage);
				}
				board.transform.localPosition = new Vector3(page * MapPage.MAP_WIDTH, 0f, 0f);
				Prefab(folder + "/Map/Pages/Map " + page, go);
			}
		}

		/// <summary>A level's node (the level before it is its prerequisite), or the end node after the last level.</summary>
		static void Node(GameObject nodemap, PuzzlePackage package, int level, int slot)
		{
			bool end = level > package.PuzzleDataList.Length;
			GameObject go = Go(end ? "End" : "Level " + level, nodemap);
			go.transform.localPosition = new Vector3(-280f + 80f * slot, slot % 2 == 0 ? -120f : 120f, 0f);
			MapNode node = end ? (MapNode)go.AddComponent<EndNode>() : go.AddComponent<LevelNode>();
			node.levelID = level;
			node.levelPrerequisites = new[] { level - 1 };
			if (!end && package.GetLevelData(level).Name == "Boss")
			{
				((LevelNode)node).showBoss = true;
				((LevelNode)node).bossType = M3Slot.BossEnemyType.Tank;
			}
		}
	}
}
