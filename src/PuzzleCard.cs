/*
 * Holds the serialized setup of one level, including objectives, limits, spawn rates, star goals
 * and tutorial prefabs. It also offers lookups over its objectives list.
 */
using UnityEngine;

[System.Serializable]
public class PuzzleCard 
{
	public PuzzleObjective[] objectives;

	private bool[] objectiveMask;

	private bool[] clearTypeMask;
	public Objective.ClearType Objective_ClearType;
	public int Objective_ResourceGoal;
	public DefeatCondition defeatCondition;
	public ResourcePair[] Objective_ResourcePairs;
	public bool fireObjectiveAll;

	/// <summary>
	/// Built on first read and cached afterwards, with one entry per PuzzleObjective.Type indexed
	/// by the enum value. For example, Score and Fire objectives set entries 1 and 8. Objectives
	/// added later are not reflected in the cached array.
	/// </summary>
	public bool[] ObjectiveMask
	{
		get{
			if(objectiveMask == null || objectiveMask.Length == 0)
			{
				objectiveMask = new bool[System.Enum.GetNames(typeof(PuzzleObjective.Type)).Length];

				foreach(PuzzleObjective objective in objectives)
				{
					objectiveMask[(int)objective.type] = true;
				}

			}
			return objectiveMask;
		}
	}

	public bool[] ClearTypeMask
	{
		get{
			// Only Clear objectives count here. For example, a Clear objective with the Ice type
			// sets entry 6. Like ObjectiveMask, the array is cached after its first build.
			if(clearTypeMask == null || clearTypeMask.Length == 0)
			{
				clearTypeMask = new bool[System.Enum.GetNames(typeof(PuzzleObjective.ClearType)).Length];

				foreach(PuzzleObjective obj in objectives)
				{
					if(obj.type == PuzzleObjective.Type.Clear)
						clearTypeMask[(int)obj.clearType] = true;
				}

			}
			return clearTypeMask;
		}
	}

	public string levelName;
	public string levelDescription;
	/// <summary>
	/// Starts with three entries, one for each star.
	/// </summary>
	public int[] starGoals = new int[3];
	public string levelBackgroundArtName;

	public Objective.Type Objective_Type = Objective.Type.Score;
	public int Objective_TurnLimit = -1;
	public int Objective_TimeLimit = -1;
 	public int SpawnRate = 10;

 	public int IngredientCap = 2;
	public float IngredientSpawnChance = 20f;

	public int FireSpawnCount = 1;
	public int FireSpawnInterval = 1;

	public int TimedBonusCap = 4;
	public float TimedBonusChance = 10f;

	public int CacheCap = 2;
	public float CacheSpawnChance = 20f;

	public GameObject[] tutorialPrefabs;
	public bool ZombieHorde;
	public int MaxInstantSpawn;
	public bool FireSpawn;

	/// <summary>
	/// Returns the first objective of the type, or null when none exists.
	/// </summary>
	public PuzzleObjective GetObjectiveForType(PuzzleObjective.Type type)
	{
		foreach (PuzzleObjective objective in objectives)
		{
			if(objective.type == type)
			{
				return objective;
			}
		}
		return null;
	}
	/// <summary>
	/// Returns 0 when the type is absent, which looks the same as a goal of 0.
	/// </summary>
	public int GetGoalForType(PuzzleObjective.Type type)
	{
		foreach (PuzzleObjective objective in objectives)
		{
			if(objective.type == type)
			{
				return objective.goal;
			}
		}
		return 0;
	}
	/// <summary>
	/// Progress is not serialized, so it starts at 0 on every load.
	/// </summary>
	public int GetProgressForType(PuzzleObjective.Type type)
	{
		foreach (PuzzleObjective objective in objectives)
		{
			if(objective.type == type)
			{
				return objective.progress;
			}
		}
		return 0;
	}

	public enum DefeatCondition
	{
		None,
		VIP,
	}
	
	[System.Serializable]
	public class ResourcePair
	{
		public M3Slot.BasicSlotType ResourceType = M3Slot.BasicSlotType.Water;
		public int ResourceGoal = 10;
	}
}
