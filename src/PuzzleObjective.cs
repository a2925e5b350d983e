using UnityEngine;

[System.Serializable]
public class PuzzleObjective 
{
	public Type type = Type.Score;
	public int goal;
	public M3Slot.BasicSlotType gemType;
	public ClearType clearType;
	
	public bool clearAll;
	
	[System.NonSerialized]
	public int progress;
	
	public enum Type
	{
		Gem,
		Score,
		Kill,
		Ingredient,				// Puzzle: Collect the target gem until it has reached the goal
		Survive,				// Fail condition: Zombie has to reach amount, then it's game over.
		Clear,					// Clear special tiles on board, uses clearType (Slime,Brick,Etc..)
		Cache,					// Supply box that can be cleared for bonus resource, fills the specified resource.
		Boss,					// The boss fight objective.
		Fire,					// Extinguish fire tiles on the board
	}
	
	public enum ClearType
	{
		Slime,
		Brick,
		Fence,
		Crate,
		Vault,
		Fire,
		Ice,
	}
}
