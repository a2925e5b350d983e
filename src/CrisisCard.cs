using UnityEngine;

[ExecuteInEditMode]
public class CrisisCard : MonoBehaviour
{
	public CardType Type;
	public bool Persistent = false;

	public CrisisCard ChainCard;						// Card that will replace this once this is draw off the deck (optional)
	public CrisisCard SpawnCard;						// Card that was spawned from this (optional)

	public bool Endless = false;							// This card stays on deck forever regardless of times drawn

	public string CardName = string.Empty;
	public string Description = string.Empty;

	public int SpawnRate = 10;
	public int Lives = 10;							// Enemy units, lives before death
	public int Damage = 6;							// Enemy damage per attack
	public int AttackSpeed = 5;						// Number of counts before enemy units attacks

	public int Rank = 1;							// Which phase to activate on
	public int Cycles = 3;							// Times this card is drawn for it be removed

	public int IngredientCap = 2;
	public float IngredientSpawnChance = 20f;				// Chance percentage to spawn an ingredient every spawncount

	public int TimedBonusCap = 4;
	public float TimedBonusChance = 10f;

	public int CacheCap = 2;
	public float CacheSpawnChance = 20f;

	public GameObject BrushTemplate;
	public GameObject HordeTemplate;


	public Objective.Type Objective_Type = Objective.Type.Score;						// Type of objective that needs to be completed
	public int Objective_TurnLimit = -1;								// Amount of turns allow, -1 means unlimited
	public int Objective_TimeLimit = -1;								// Amount of time allowed, -1 means unlimited

	public int Objective_ResourceGoal = 0;
 	public ResourcePair[] Objective_ResourcePairs;


	public enum CardType
	{
		Collect,
		EnemySpawn,
		Horde,
		Bleed,
		Fire,
		Fortify,
		HordePieceSpawn,
		HordePiece,
	}
	
	[System.Serializable]
	public class ResourcePair
	{
		public M3Slot.BasicSlotType ResourceType = M3Slot.BasicSlotType.Water;
		public int ResourceGoal = 10;
	}
}
