/*
 * Map node for one level that shows its level number, up to three earned stars, and optionally a
 * boss. Awake adds the rating and boss children from prefabs at runtime. OnEnable then sets up the
 * boss from showBoss and bossType, and Start sets the stars. Tapping a cleared or available level
 * fills and opens the location panel, and tapping a gated one opens the gate popup, whose callback
 * reconfigures the node.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LevelNode : MapNode
{
	public GameObject star1;
	public GameObject star2;
	public GameObject star3;

	public AEAnimator bossAnimator;
	public SpriteRenderer bossSprite;
	public bool showBoss;
	public M3Slot.BossEnemyType bossType;
	/// <summary>
	/// Local position the boss is moved to each time OnEnable runs with level data.
	/// </summary>
	private Vector3 BOSS_ORIGIN = new Vector3(0, 50, -1);

	protected override void Awake()
	{
		base.Awake();

		// The node also runs in the editor, but children are added only in play mode, so in the
		// editor the star and boss fields hold whatever the inspector set.
		if (Application.isPlaying)
		{
			// Instantiate the effects.
			var prefab = Resources.Load<GameObject>("UI/LevelNode/Rating");
			var obj = NGUITools.AddChild(gameObject, prefab, true, false);
			star1 = obj.transform.FindChild("1 Star").gameObject;
			star2 = obj.transform.FindChild("2 Star").gameObject;
			star3 = obj.transform.FindChild("3 Star").gameObject;

			var bossPrefab = Resources.Load<GameObject>("UI/LevelNode/Boss");
			bossAnimator = NGUITools.AddChild(gameObject, bossPrefab, true, false).GetComponent<AEAnimator>();
			bossSprite = bossAnimator.GetComponent<SpriteRenderer>();
		}
	}
	
	void Start ()
	{
		SetStars();
	}
		
	/// <summary>
	/// ShowBoss and HideBoss only store showBoss and bossType, so a change takes effect the next
	/// time the node is enabled.
	/// </summary>
	void OnEnable()
	{
		if (showBoss)
		{
			if (LevelData != null)
			{
				bossAnimator.transform.localPosition = BOSS_ORIGIN;

				// Boss node
				int stars = SaveData.GetStars(LevelData);
				// An unbeaten level (zero stars) shows the looping boss animation, and one with
				// any stars shows the dead sprite instead. A bossType other than these three
				// leaves the animation clip or sprite as it was.
				if (stars == 0)
				{
					bossAnimator.Active = true;
					bossSprite.enabled = false;
					
					if (bossType == M3Slot.BossEnemyType.Tank)
					{
						bossAnimator.Scale = 0.6f;
						bossAnimator.Play("Orc Boss", true, "Default");
					}
					else if (bossType == M3Slot.BossEnemyType.Icy)
					{
						bossAnimator.Scale = 1.0f;
						bossAnimator.Play("Ice Dragon Idle", true, "Default");
					}
					else if (bossType == M3Slot.BossEnemyType.Drake)
					{
						bossAnimator.Scale = 1.0f;
						bossAnimator.Play("Fire Dragon Idle", true, "Default");
					}
				}
				else
				{
					bossAnimator.Active = false;
					bossSprite.enabled = true;
					
					if (bossType == M3Slot.BossEnemyType.Tank)
						bossSprite.sprite = Resources.Load<Sprite>("Art/dead_boss_node");
					else if (bossType == M3Slot.BossEnemyType.Icy)
						bossSprite.sprite = Resources.Load<Sprite>("Art/ice_dragon_dead");
					else if (bossType == M3Slot.BossEnemyType.Drake)
						bossSprite.sprite = Resources.Load<Sprite>("Art/dragon_dead");
				}
			}
			NGUITools.SetActive(bossAnimator.gameObject, true);
		}
		else
		{
			NGUITools.SetActive(bossAnimator.gameObject, false);
		}
	}
	
	private void SetStars() {
		// Stars count as zero without level data; e.g. 2 stars shows star1 and star2 and hides
		// star3.
		int stars = LevelData!=null ? SaveData.GetStars(LevelData) : 0;
		NGUITools.SetActive(star1, stars>=1);
		NGUITools.SetActive(star2, stars>=2);
		NGUITools.SetActive(star3, stars>=3);
	}
	
	protected override void HandleTap() {
		// A MapPage must be among the parents, because its package supplies the level data and the
		// gate star count.
		PuzzlePackage package = this.GetComponentInParent<MapPage>().package;
		// States other than Cleared, Available and Gated fall through, so a tap on them does
		// nothing.
		if (nodeState==NodeState.Cleared || nodeState==NodeState.Available) {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Map Screen - Level Node Clicked", new string[]{
				"Level = "+levelID.ToString(),
				"Current Score = "+SaveData.GetScore(LevelData).ToString(),
				"Current Stars = "+SaveData.GetStars(LevelData).ToString()
			});
			
			// Needs an active object named LocationPanel that carries a MapLocationInfo.
			MapLocationInfo locationInfo = GameObject.Find("LocationPanel").GetComponent<MapLocationInfo>();
			locationInfo.LevelData = package.GetLevelData(levelID);
			locationInfo.ShowPanel();
			
			// The tapped map is recorded as the current map only in the master scene.
			if (SingletonMonoBehaviour<SceneManager>.Instance.IsCurrentlyMaster) {
				SaveData.CurrentMap = NGUITools.FindInParents<MapPage>(gameObject).mapID;
			}
		} else if (nodeState==NodeState.Gated) {
			LevelGatePopup.Display(package, levelID, package.StarsRequiredAtGate(levelID), delegate() {
				Configure ();
			});
		}
	}
	
	protected override void Configure() {
		base.Configure();
		
		UILabel label = this.gameObject.GetComponentInChildren<UILabel>();
		label.text = levelID.ToString();
	}

	/// <summary>
	/// Only stores the choice; OnEnable applies it the next time the node is enabled.
	/// </summary>
	public void ShowBoss(M3Slot.BossEnemyType bossType)
	{
		showBoss = true;
		this.bossType = bossType;
	}

	public void HideBoss()
	{
		showBoss = false;
	}
}
