/*
 * The game's scene state: which scene is shown, the level and package being played, what the map
 * animates after a level, and the power-ups taken into the next level. LoadLevel starts a scene
 * change through TransitionScene: it puts the transition prefab into the current scene (whose
 * Awake sees no nextScene and only registers itself), then sets nextScene and plays the prefab's
 * tween. When that tween ends, TransitionScene.LoadNextScene loads TransitionEndScene, whose
 * TransitionScene loads nextScene additively, records it as CurrentScene and, when its own tween
 * ends, clears IsLoadingLevel. A LoadLevel made while a change is running is ignored.
 */
using UnityEngine;

public class SceneManager : SingletonMonoBehaviour<SceneManager>
{
	public const string TRANSITION_PREFAB = "UI/Transition";
	public const string TRANSITION_END_SCENE = "TransitionEndScene";

	private PuzzlePackage currentPackage;
	private PuzzlePackage masterPackage;

	public string CurrentScene { get; set; }
	public PuzzleData CurrentLevelData { get; set; }
	public bool IsLoadingLevel { get; set; }
	public int LastLevelPlayed { get; set; }	// -1 is none
	public bool GameLaunched { get; set; }
	public bool PowerUp1 { get; set; }
	public bool PowerUp2 { get; set; }
	public bool PowerUp3 { get; set; }

	// Set after a download of the master package; until then, the one the package manager has
	public PuzzlePackage MasterPackage
	{
		get
		{
			if (masterPackage == null) masterPackage = PuzzlePackageManager.GetPackageByName(PuzzlePackageManager.MASTER_PACKAGE_NAME);
			return masterPackage;
		}
		set { masterPackage = value; }
	}

	// The package the map shows; the master package until another is chosen
	public PuzzlePackage CurrentPackage
	{
		get
		{
			if (currentPackage == null) currentPackage = MasterPackage;
			return currentPackage;
		}
		set { currentPackage = value; }
	}

	public bool IsCurrentlyMaster
	{
		get { return CurrentPackage == MasterPackage; }
	}

	protected override void Init()
	{
		CurrentScene = Application.loadedLevelName;
		LastLevelPlayed = -1;
		SaveData.Load();
	}

	public void LoadLevel(string sceneName)
	{
		if (IsLoadingLevel) return;
		IsLoadingLevel = true;
		CurrentScene = TRANSITION_END_SCENE;

		Instantiate(Resources.Load<GameObject>(TRANSITION_PREFAB));
		TransitionScene.nextScene = sceneName;
		TransitionScene.Main.tween.enabled = true;
	}
}
