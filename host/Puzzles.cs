using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Hosting;
using static Host.Build;

namespace Host
{
	/// <summary>
	/// The master package's puzzles "MasterDK/Puzzles/Name": one line of settings and a grid of tokens each,
	/// built into a Puzzle (its PuzzleCard) with an M3Board and its slots, overlay, horde and tutorial layers.
	/// A token is a tile (Board.Tiles), a mark (line tile | -, pulse *, crate hits 1-3, vault or zombie kind)
	/// and overlays (~ slime, # fence, = ice, ! horde spawn). Settings: moves= time= colors= (the tiles that
	/// refill), the objectives in order (score= gem=A:n slime= fence= ice= crate= vault= fire=n|all rescue=
	/// kill= survive= boss=), horde= (spawn rate), survivors= (cap), bosshp=, lesson=hammer|grenade|bodyguard,
	/// tile=c,r,steps,dir (tutorial tile), grenade=c,r (the lesson's grenade), c,r=token (a cell over the grid).
	/// Rows starting with '!' are tutorial steps: "!1s Friend text" (s story, g game, o game dialogue only, p power-up).
	/// </summary>
	public static class Puzzles
	{
		public class Spec
		{
			public string Name, Settings;
			public string[] Rows;

			public Spec(string name, string settings, params string[] rows)
			{
				Name = name;
				Settings = settings;
				Rows = rows;
			}
		}

		// A board whose pattern has no move but three: swipe 2 2 down makes a row of three A (the one the levels
		// use), swipe 6 2 left a column of A, swipe 2 5 down a row of G.
		static readonly string[] Plain =
		{
			"A F G R W A F",
			"G R W A F A R",
			"W A A G R W A",
			"A A R W A F G",
			"R W A F G R W",
			"A F G R W A F",
			"G G W A F G R",
		};

		public static readonly Spec[] All =
		{
			new Spec("Tutorial", "moves=10 score=300 colors=AFGRW tile=0,3,1+2,none tile=1,3,1+2,none tile=2,3,1+2,none tile=2,2,1,down",
				"A F G R W A", "G R W A F G", "W A A G R W", "A A R W A F", "R W A F G R", "A F G R W A",
				"!1s Friend The dead are walking! Help me hold the town.",
				"!1s Villain My horde will eat your supplies!",
				"!1g Friend Swipe the supplies down to make a row of three.",
				"!2o Friend Well done! Match more supplies to reach the goal."),
			new Spec("Score", "moves=2 score=1500 colors=AFGRW 4,6=G| 5,6=G 6,5=G 6,0=@"),
			new Spec("Gems", "moves=10 gem=A:6 colors=AFGRW"),
			new Spec("Slime", "moves=10 slime=3 colors=AFGRW 0,3=A~ 1,3=A~ 2,3=R~"),
			new Spec("Fence", "moves=10 fence=2 colors=AFGRW 0,3=A# 5,5=A#"),
			new Spec("Ice", "moves=10 ice=2 colors=AFGRW 0,3=A= 6,6=R="),
			new Spec("Crate", "moves=10 crate=2 colors=AFGRW 2,4=C1 5,1=C2"),
			new Spec("Vault", "moves=10 vault=1 score=500 colors=AFGRW 2,4=La"),
			new Spec("Fire", "moves=10 fire=all colors=AFGRW 0,3=W 1,3=W 2,2=W 3,3=^ 6,0=^"),
			new Spec("Rescue", "moves=10 rescue=2 survivors=1 colors=AFGRW 5,1=A",
				"A F G R W A F", "G R W A F G R", "W A A G R W A", "A A R W A F G", "R W A F G R W", "A F G S W A F", "v v v v v v v"),
			new Spec("Zombies", "moves=10 kill=3 horde=3 colors=AFGRW 0,3=F 2,2=F 1,3=A 2,3=A 3,2=A 3,4=F! 5,5=B 4,3=R"),
			new Spec("Sniper", "moves=10 score=500 colors=AFGRW lesson=hammer tile=4,5,1+2,point",
				"!2p Friend Tap the glowing tile to shoot it."),
			new Spec("Survive", "moves=10 survive=3 horde=5 colors=AFGRW 0,6=V 6,0=F!"),
			new Spec("Boss", "moves=10 boss=1 bosshp=6 colors=AFGRW",
				"A F G R W A F", "G R W A F A R", "W A F G R W A", "F G R R A F G", "R W k k k R W", "A F k Kt k A F", "G R k k k G R"),
			new Spec("Grenade", "moves=10 score=500 colors=AFGRW lesson=grenade grenade=3,5 tile=3,5,1+2,right tile=4,5,2,none",
				"!2p Friend Swipe the grenade into the supplies."),
			new Spec("TimeLimit", "time=30 score=3000 colors=AFGRW 0,3=F 1,3=G 2,2=F 5,1=G 1,6=R"),
			new Spec("Specials", "moves=10 score=2000 colors=AFGRW 4,6=G* 6,5=G",
				"A F A R W A F", "A A W A A G R", "W A F G R R A", "F G R W R F R", "R W F F G R W", "F F G F W R F", "G R W A F G R"),
			new Spec("Bodyguard", "moves=10 kill=1 colors=AFGRW lesson=bodyguard tile=3,2,1+2,point 3,0=Z",
				"!2p Friend Tap a tile to place your bodyguard."),
			new Spec("Coins", "moves=3 score=150 colors=AFGRW"),
			new Spec("Supplies", "moves=3 score=150 colors=AFGRW"),
			new Spec("Inferno", "moves=5 score=1000 colors=GD", "F F A F", "^ ^ ^ ^", "^ ^ ^ ^"),
		};

		// The event package's levels play boards of the master package's.
		static readonly string[] EventBoards = { "Gems", "Crate", "Zombies", "Boss" };

		public static void Register()
		{
			foreach (Packages.Level level in Packages.MasterLevels)
			{
				Prefab(Packages.Master + "/Puzzles/" + level.Name, Puzzle(Array.Find(All, s => s.Name == level.Name), level.StarGoals));
			}
			for (int i = 0; i < Packages.EventLevels.Length; i++)
			{
				Prefab(Packages.Event + "/Puzzles/" + Packages.EventLevels[i].Name, Puzzle(Array.Find(All, s => s.Name == EventBoards[i % EventBoards.Length]), Packages.EventLevels[i].StarGoals));
			}
		}

		/// <summary>A Puzzle prefab from its spec.</summary>
		public static GameObject Puzzle(Spec spec, int[] starGoals)
		{
			GameObject root = Engine.CreatePrefab(spec.Name);
			Puzzle puzzle = root.AddComponent<Puzzle>();
			PuzzleCard card = puzzle.Card = new PuzzleCard();
			card.levelName = spec.Name;
			card.starGoals = (int[])starGoals.Clone();
			card.levelBackgroundArtName = spec.Name.ToLowerInvariant();
			GameObject boardGo = Go("Board", root);
			M3Board board = boardGo.AddComponent<M3Board>();
			GameObject overlay = Go("Overlayer", boardGo);
			overlay.AddComponent<BoardOverlayer>();
			GameObject horde = Go("HordeLayer", boardGo);
			horde.AddComponent<HordeLayer>();

			List<string> rows = new List<string>();
			List<TutorialStepInfo> steps = new List<TutorialStepInfo>();
			foreach (string row in spec.Rows.Length > 0 && !spec.Rows[0].StartsWith("!") ? spec.Rows : Concat(Plain, spec.Rows))
			{
				if (row.StartsWith("!"))
				{
					string[] w = row.Substring(1).Split(new[] { ' ' }, 3);
					steps.Add(new TutorialStepInfo { tutorialStep = w[0][0] - '0', isStory = w[0][1] == 's', dialogueOnly = w[0][1] == 'o', isPowerUpTutorial = w[0][1] == 'p', character = (TutorialStepInfo.Character)Enum.Parse(typeof(TutorialStepInfo.Character), w[1]), dialogue = w[2] });
				}
				else
				{
					rows.Add(row);
				}
			}
			string[][] grid = rows.ConvertAll(r => r.Split(' ')).ToArray();
			int height = grid.Length, width = grid[0].Length;
			List<PuzzleObjective> objectives = new List<PuzzleObjective>();
			TutorialInfo tutorial = null;
			int bossHealth = 3;
			foreach (string setting in spec.Settings.Split(' '))
			{
				string[] kv = setting.Split(new[] { '=' }, 2);
				string key = kv[0], value = kv[1];
				string[] v = value.Split(':', ',');
				if (key.Contains(","))
				{
					string[] at = key.Split(',');
					grid[int.Parse(at[1])][int.Parse(at[0])] = value;
					continue;
				}
				switch (key)
				{
				case "moves": card.Objective_TurnLimit = int.Parse(value); break;
				case "time": card.Objective_TimeLimit = int.Parse(value); break;
				case "colors":
					for (int i = 0; i < board.availableTileSet.Length; i++)
					{
						board.availableTileSet[i] = value.IndexOf(Board.Colours[i]) >= 0;
					}
					break;
				case "horde": card.ZombieHorde = true; card.SpawnRate = int.Parse(value); break;
				case "survivors": card.IngredientCap = int.Parse(value); break;
				case "bosshp": bossHealth = int.Parse(value); break;
				case "lesson":
				case "tile":
					if (tutorial == null)
					{
						tutorial = board.tutorial = Go("Tutorial", boardGo).AddComponent<TutorialInfo>();
						tutorial.FreebieString = "";
					}
					if (key == "lesson")
					{
						tutorial.specialTutorial = (TutorialInfo.SpecialTutorial)Enum.Parse(typeof(TutorialInfo.SpecialTutorial), value == "bodyguard" ? "ProtectorTutorial" : value + "Tutorial", true);
						tutorial.FreebieString = "free_" + value;
						break;
					}
					TutorialTile tile = Go("TutorialTile", tutorial.gameObject).AddComponent<TutorialTile>();
					tile.transform.localPosition = Position(int.Parse(v[0]), int.Parse(v[1]), width, height);
					tile.tutorialStep = Array.ConvertAll(v[2].Split('+'), int.Parse);
					tile.doodadDirection = (TutorialDoodad.Direction)Enum.Parse(typeof(TutorialDoodad.Direction), v[3], true);
					break;
				case "grenade": break;
				default:
					PuzzleObjective objective = new PuzzleObjective();
					PuzzleObjective.ClearType clear;
					if (Enum.TryParse(key, true, out clear))
					{
						objective.type = PuzzleObjective.Type.Clear;
						objective.clearType = clear;
					}
					else
					{
						objective.type = key == "rescue" ? PuzzleObjective.Type.Ingredient : (PuzzleObjective.Type)Enum.Parse(typeof(PuzzleObjective.Type), key, true);
						objective.gemType = (M3Slot.BasicSlotType)Math.Max(Board.Colours.IndexOf(value[0]), 0);
					}
					objective.clearAll = value == "all";
					objective.goal = objective.clearAll ? 1 : int.Parse(v[v.Length - 1]);
					objectives.Add(objective);
					break;
				}
			}
			card.objectives = objectives.ToArray();
			if (tutorial != null)
			{
				tutorial.tutorialSteps = steps.ToArray();
			}
			board.BoardDimensions = new Vector2(width, height);

			M3Slot[,] slots = new M3Slot[width, height];
			for (int r = 0; r < height; r++)
			{
				for (int c = 0; c < width; c++)
				{
					slots[c, r] = Slot(boardGo, grid[r][c], Position(c, r, width, height), overlay, horde, bossHealth);
				}
			}
			foreach (string setting in spec.Settings.Split(' '))
			{
				if (setting.StartsWith("grenade="))
				{
					string[] at = setting.Substring(8).Split(',');
					M3Slot slot = slots[int.Parse(at[0]), int.Parse(at[1])];
					slot.TutorialTile = true;
					slot.TutorialStep = 1;
				}
			}
			foreach (M3Slot boss in slots)
			{
				if (boss.Type == M3Slot.SlotType.Conflict && boss.ConflictType == M3Slot.ConflictSlotType.Boss)
				{
					// The boss and its area point at the boss, as the level editor saves them.
					foreach (M3Slot slot in slots)
					{
						if (slot.IsBoss && (slot.transform.localPosition - boss.transform.localPosition).magnitude < 1.5f * M3Board.SLOT_SIZE)
						{
							Set(slot, "associatedBossSlot", boss);
						}
					}
				}
			}
			// In front of the board's camera, which sits at the board spawn.
			root.transform.localPosition = new Vector3(0f, 0f, 10f);
			return root;
		}

		static IEnumerable<string> Concat(string[] a, string[] b)
		{
			List<string> all = new List<string>(a);
			all.AddRange(b);
			return all;
		}

		/// <summary>A cell's place on the board: column c from the left, row r from the top, SLOT_SIZE apart.</summary>
		public static Vector3 Position(int c, int r, int width, int height)
		{
			return new Vector3((c - (width - 1) / 2f) * M3Board.SLOT_SIZE, ((height - 1) / 2f - r) * M3Board.SLOT_SIZE, 0f);
		}

		/// <summary>One slot from its token, with its attach and horde spawn tiles.</summary>
		static M3Slot Slot(GameObject board, string token, Vector3 position, GameObject overlay, GameObject horde, int bossHealth)
		{
			GameObject go = Go("Slot", board);
			go.transform.localPosition = position;
			go.AddComponent<SpriteRenderer>();
			M3Slot slot = go.AddComponent<M3Slot>();
			char tile = token[0], mark = token.Length > 1 ? token[1] : ' ';
			int colour = Board.Colours.IndexOf(tile);
			int kind = Board.Tiles.IndexOf(tile);
			Set(slot, "lockBasicType", tile != '?');
			Set(slot, "basicType", (M3Slot.BasicSlotType)Math.Max(colour, 0));
			if (colour < 0 && tile != '?')
			{
				string[] t = Board.Kinds[kind].Split('.');
				Set(slot, "type", Enum.Parse(typeof(M3Slot.SlotType), t[0]));
				Set(slot, t[0] == "Special" ? "specialType" : t[0] == "Conflict" ? "conflictType" : "emptyType", Enum.Parse(typeof(M3Slot).GetNestedType(t[0] + "SlotType"), t[1]));
			}
			if (colour >= 0 && Board.SpecialMarks.IndexOf(mark) >= 0)
			{
				Set(slot, "type", M3Slot.SlotType.Special);
				Set(slot, "specialType", mark == '*' ? M3Slot.SpecialSlotType.Platinum : M3Slot.SpecialSlotType.Gold);
				Set(slot, "mGoldType", mark == '-' ? M3Slot.Shape.Vertical : M3Slot.Shape.Horizontal);
			}
			if (tile == 'Z' && mark != ' ')
			{
				Set(slot, "zombieType", (HordeSpawnTile.ZombieType)Board.ZombieMarks.IndexOf(mark));
			}
			if (tile == 'C')
			{
				Set(slot, "crateConditionLevel", (M3Slot.CrateConditionLevel)(mark - '1'));
			}
			if (tile == 'L')
			{
				Set(slot, "vaultColor", (M3Slot.BasicSlotType)Board.Colours.IndexOf(char.ToUpperInvariant(mark)));
				Set(slot, "vaultDispersion", new[] { 2 });
			}
			if (tile == 'K')
			{
				Set(slot, "bossType", (M3Slot.BossEnemyType)Board.BossMarks.IndexOf(mark));
				Set(slot, "bossHealth", bossHealth);
				Set(slot, "minBossAttackFrequency", 1);
				Set(slot, "maxBossAttackFrequency", 2);
				Set(slot, "minBossAttackCount", 1);
				Set(slot, "maxBossAttackCount", 1);
			}
			foreach (char o in token.Substring(1))
			{
				int attach = Board.AttachMarks.IndexOf(o);
				if (attach >= 0)
				{
					GameObject a = Go("AttachTile", overlay);
					a.transform.localPosition = position;
					a.AddComponent<SpriteRenderer>();
					a.AddComponent<AttachTile>().AttachType = (AttachTile.Type)attach;
				}
				if (o == '!')
				{
					GameObject h = Go("HordeSpawnTile", horde);
					h.transform.localPosition = position;
					h.AddComponent<SpriteRenderer>();
					h.AddComponent<HordeSpawnTile>().MovementDirection = HordeSpawnTile.Direction.South;
				}
			}
			return slot;
		}

		/// <summary>Sets a field as the inspector saves it (private serialized fields too).</summary>
		public static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
		}
	}
}
