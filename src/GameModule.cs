/*
 * Builds the current puzzle board under boardSpawn, points the board's match, clear and
 * end-of-turn callbacks back at this component, and passes those events on to the objectives
 * object by message. Start registers this instance as Main, reads the level number from the scene
 * manager and calls LoadLevel. LoadLevel builds a board only when no Puzzle exists yet. NextLevel
 * advances the level number, rebuilds the board and reloads after a delay, while FailLevel only
 * reloads after the delay.
 */
using UnityEngine;
using System.Collections;

public class GameModule : MonoBehaviour
{
	public GameObject boardSpawn;
	public GameObject objectives;
	public GameObject overlayer;
	public GameObject hordelayer;
	public UITexture backgroundArt;
	public BoardSublayer underLayer;
	public bool editorMode;

	private int currentLevel;

	
	/// <summary>
	/// Set only in Start, so Main is null until this component has started.
	/// </summary>
	private static GameModule main = null;
	public static GameModule Main{
		get {
			return main;
		}
	}
	

	void Start () 
	{
		main = this;

		currentLevel = SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level;

		LoadLevel();
	}

	public void BuildLevel(PuzzleData levelData)
	{
		// DestroyImmediate is needed because Destroy defers removal to the end of the frame, so
		// childCount would not drop and the loop would never end.
		while (boardSpawn.transform.childCount > 0)
			DestroyImmediate(boardSpawn.transform.GetChild(0).gameObject);
		
		GameObject obj = NGUITools.AddChild(boardSpawn, levelData.Package.GetPuzzle(levelData).gameObject);
		// Strips the suffix Unity adds to instantiated copies, so the child keeps the prefab's
		// name.
		obj.name = obj.name.Replace("(Clone)", string.Empty);
	}
	
	public void LoadLevel()
	{
		// We are loading straight from the GameplayScene in editor. Make the current board.
		if(Puzzle.Main == null)
			BuildLevel(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData);


		M3Board board = null;
		if (M3Board.Main != null)
			board = M3Board.Main;

		// Finds the layer by its scene object name, not through the underLayer field.
		BoardSublayer underlayer = GameObject.Find("UnderLayer").GetComponent<BoardSublayer>();
		underlayer.AddLayerTiles(board);

		if(board.tutorial != null) BoardOverlayer.Main.ConfigureBlackoutLayer(board.tutorial.gameObject);
	 
		objectives.GetComponent<ObjectiveController>().LoadLevel();
		
		// Each string matches a public method of this component, and eventReceiver points the
		// board at this object.
		board.eventReceiver = gameObject;
		board.matchCallback = "GemsMatched";
		board.clearCallback = "GemsCleared";
		board.endTurnCallback = "EndOfTurn";
	}

	void NextLevel()
	{
		currentLevel++;
		SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData = SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage.GetLevelData(currentLevel);
		BuildLevel(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData);
		
		StartCoroutine(DelayedLoad());
	}

	void FailLevel()
	{
		// Replay same level after delay
		StartCoroutine(DelayedLoad());
	}

	/// <summary>
	/// Waits two seconds of scaled game time and then runs the full LoadLevel setup.
	/// </summary>
	IEnumerator DelayedLoad()
	{
		yield return new WaitForSeconds(2.0f);

		LoadLevel();
	}

	public void GemsMatched(M3Slot[] slots)
	{
		// Only the first slot's basic type is forwarded, so an empty array throws here.
		objectives.SendMessage("GemMatch", slots[0].BasicType, SendMessageOptions.DontRequireReceiver);
	}

	public void GemsCleared(M3Slot[] slots)
	{
		objectives.SendMessage("GemClear", slots, SendMessageOptions.DontRequireReceiver);
	}
	
	public void EndOfTurn()
	{
		objectives.SendMessage("EndOfTurn", SendMessageOptions.DontRequireReceiver);
	}
}
