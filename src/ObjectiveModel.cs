/*
 * Plain data class, not a component, grouping the settings of one objective; goal starts at 10 and
 * both limits start at -1.
 */
using UnityEngine;

public class ObjectiveModel
{
	public Objective.Type objectiveType;
	public Objective.ClearType objectiveClearType;
	
	public M3Slot.BasicSlotType gemType;
	
	public int goal = 10;
	
	public PuzzleCard.ResourcePair[] objective_resourcePairs;
	
	public int turnLimit = -1;
	public int timeLimit = -1;
}
