/*
 * Plain data holder with no behavior, filled by LevelGoalSet.GetModel with the same references
 * that component holds.
 */
using UnityEngine;

/// <summary>
/// A simple data class for storing properties of a Level Goal Set that get passed into M3GameManager.
/// </summary>
public class LevelModel
{
	//Number of objectives required at an index, (0,1,2) to get (1,2,3) stars
	public int[] starGoals = new int[3];
	
	public CrisisCard[] primeCrisisSet;
	public CrisisDeck crisisDeck;
	public CrisisDeck crisisStartingHand;
	public bool fullMoves;
	public LevelGoalSet.DefeatCondition defeatCondition;
}
