/*
 * Serializable link between a board prefab and a goal set prefab, tagged with a levelID. On first
 * use each getter loads its prefab by stored name from Resources under MapList/ or GoalSetList/
 * and caches the component. The setters only record the assigned object's name.
 */
using UnityEngine;

/// <summary>
/// Maps all boards to corresponding level goal sets.
/// </summary>
[System.Serializable]
public class LevelMapping
{
    public M3Board Board
    {
        get
        {
            if (board == null)
            {
                if (Debug.isDebugBuild) {
                    Debug.Log("Loading Board: " + boardName);
                }
                
                GameObject boardPrefab = Resources.Load("MapList/" + boardName, typeof(GameObject)) as GameObject;
                board = boardPrefab.GetComponent<M3Board>();
            }
            return board;
        }
        set
        {
            // Only the name changes, so a board already cached is still what the getter returns.
            boardName = value.name;
        }
    }
    
    public LevelGoalSet Goalset
    {
        get
        {
            if (goalset == null)
            {
                GameObject prefab = Resources.Load("GoalSetList/" + goalsetName, typeof(GameObject)) as GameObject;
                goalset = prefab.GetComponent<LevelGoalSet>();
            }
            return goalset;
        }
        set
        {
            goalsetName = value.name;
        }
    }
	
	public M3Board board;
	public string boardName;
	public LevelGoalSet goalset;
	public string goalsetName;
	
	//Board and Goalset are tied together by levelID.
	public int levelID;
}
