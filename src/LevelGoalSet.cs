/*
 * Editor component holding one level's star goals, crisis cards and decks, move setting, defeat
 * condition, and presentation data such as name, art and tutorials. GetModel copies the gameplay
 * fields into a new LevelModel.
 */
using UnityEngine;

/// <summary>
/// Component representing the level goals required to beat a level. This is used by the level editor only.
/// </summary>
public class LevelGoalSet : MonoBehaviour {
	
	/// <summary>
	/// There are the number of objectives required on top of score to get 1/2/3 stars respectively.
	/// </summary>
	public int[] starGoals = new int[3];
	
	/// <summary>
	/// Level may have a cannonical set of cards that are always played.
	/// </summary>
	public CrisisCard[] primeCrisisSet;
	public CrisisDeck crisisDeck;
	public CrisisDeck crisisStartingHand;

	public bool fullMoves = false;
	
	/// <summary>
	/// Simple Level Goals are Score, Clear N Pieces and Collect N Pieces
	/// </summary>
	[System.Serializable]
	public class LevelGoal{
	public Objective.Type objectiveType;
	public M3Slot.BasicSlotType gemType;
	public int limit;
	}

	public enum DefeatCondition
	{
		None = 0,
		VIP = 1,
	}

	/// <summary>
	/// Get a new instance of the level model from the data in this component
	/// </summary>
	/// <returns>The model.</returns>
	/// 
	public LevelModel GetModel()
	{
				//Create a level model.
		var model = new LevelModel(){
			primeCrisisSet = primeCrisisSet,
			crisisDeck = crisisDeck,
			crisisStartingHand = crisisStartingHand,
			starGoals = starGoals,
			fullMoves = fullMoves,
			defeatCondition = defeatCondition,
		};
		
		// The model shares this component's arrays and deck references rather than copies, so
		// changing starGoals through one changes the other.
		return model;
	}
	
	public string levelName;
	public string levelDescription;
	public Texture2D levelBackgroundArt;
	
	public GameObject[] tutorialPrefabs;

	/// <summary>
	/// Defaults to None, the zero value, unless it is set in the inspector.
	/// </summary>
	public DefeatCondition defeatCondition;
}
