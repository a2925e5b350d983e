/*
 * Holds template objects and cards for level editing; Main finds the object named
 * "EditorTemplates" and fetches this component on every access, without caching.
 */
using UnityEngine;

public class EditorTemplates : MonoBehaviour
{
	public M3Board NewBoard;
	public CrisisCard NewObjective;
	public LevelGoalSet NewGoalSet;
	public GameObject NewBrushTemplate;
	public GameObject NewHordeTemplate;
	public GameObject brushTile;
	public GameObject hordeSpawnTile;
	public CrisisCard DefaultHordeCard;
	public static EditorTemplates Main { 
		get {return GameObject.Find("EditorTemplates").GetComponent<EditorTemplates>();}
	}
}
