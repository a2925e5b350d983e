/*
 * Runs a horizontally scrolling world map for the current puzzle package, made of equal-width
 * pages, each two thirds of the UI root's active height wide. Update works out which page the
 * scroll position is on, and GoToPage enables the pages near it and disables the rest. On the
 * first LateUpdate after Start, the player marker is placed, or animated from the last played
 * level to the next one when that level is the highest finished. The map is then scrolled to
 * centre on the marker or on a replayed level. Edge and snap helpers report scroll limits to their
 * callers.
 */
using UnityEngine;
using System.Collections; 
using System.Collections.Generic;

public class WorldMap : MonoBehaviour {
	public TweenPosition rootMapTween;
	
	public GameObject playerMarker;
	
	private PuzzlePackage package;
	/// <summary>
	/// currentPage and prevPage are 1-based page numbers. prevPage lets Update react only when the
	/// page changes.
	/// </summary>
	private int currentPage = 1;
	private int lastPage = 1;
	private int prevPage = 1;
	private MapPage[] maps;
	private float mapWidth = 0f;
	/// <summary>
	/// -1 means the highest finished level has not yet been read from the save. The property loads
	/// it once, on first use.
	/// </summary>
	private int highestLevelFinished = -1;
	private bool isAnimating;
	private bool plantMarker;
	
	public int HighestLevelFinished {
		get {
			if (this.highestLevelFinished == -1) {
				this.highestLevelFinished = SaveData.GetHighestLevel(this.package);
			}
			return this.highestLevelFinished;
		}
	}
	
	/// <summary>
	/// index is 0-based. The array sized by numMapPages is created lazily, and a page prefab is
	/// instantiated only the first time that page is enabled. Disabled pages are kept for reuse
	/// rather than destroyed.
	/// </summary>
	private void ToggleMap(int index, bool toggle) {
		if (maps == null) {
			maps = new MapPage[package.numMapPages];
		}
		if (toggle) {
			if (maps[index] == null) {
				maps[index] = NGUITools.AddChild(this.gameObject, this.package.GetMapPage(index).gameObject, true, false).GetComponent<MapPage>();
			}
			maps[index].Enable(true);
			Debug.Log("Enabled Map Page " + index);
		} else {
			if (maps[index] != null) {
				maps[index].Enable(false);
				Debug.Log("Disabled Map Page " + index);
			}
		}
	}
	
	private void Update() {
		// mapWidth stays 0 until Start computes it, so nothing runs before then.
		if (this.mapWidth == 0f) {
			return;
		}
		
		// Counts the pages scrolled fully past. With mapWidth 640 and local x -1500, xpos is 1500,
		// which passes 640 and 1280 but not 1920, giving page 3.
		var curPage = 1;
		float xpos = this.transform.localPosition.x * -1;

		for (int i = 0; i < this.package.numMapPages; i++) {
			if (xpos < (i + 1) * this.mapWidth) {
				break;
			}
			
			curPage++;
		}
		
		this.currentPage = curPage;
		
		if (this.currentPage != this.prevPage) {
			this.GoToPage(this.currentPage);
			this.prevPage = this.currentPage;
		}
	}
	
	void LateUpdate() {
		// Start sets plantMarker, so this runs once, on the first frame after Start.
		if(this.plantMarker) {
			this.plantMarker = false;
			
			MapNode[] nodes = this.gameObject.GetComponentsInChildren<MapNode>(true);
			int fromMapID = 0;
			int toMapID = 0;
			
			Vector3 fromPoint = new Vector3(0f,0f,0f);
			Vector3 toPoint = new Vector3(0f,0f,0f);
			
			// Only when the level just played is the highest finished are the from and to nodes
			// looked up, with touch input disabled.
			if(SceneManager.Instance.LastLevelPlayed == HighestLevelFinished) {
				MapBoardInput.TouchPanel.DisableTouch = true;
				foreach(MapNode m in nodes) {

                    // Node positions are converted into this map's local space for the marker
                    // tween's end points.
                    if (m.levelID == SceneManager.Instance.LastLevelPlayed) { fromMapID = m.MapID; fromPoint = this.transform.InverseTransformPoint(m.transform.position); }
                    if (m.levelID == SceneManager.Instance.LastLevelPlayed + 1) { toMapID = m.MapID; toPoint = this.transform.InverseTransformPoint(m.transform.position); }
				}
			}
			
			MapNode nodeToCenterMapAround = null;
			// Both nodes must be found with a positive MapID. Otherwise the marker is placed
			// directly without animation.
			if(fromMapID > 0 && toMapID > 0) {

                TweenPosition markerTween = playerMarker.GetComponent<TweenPosition>();
                markerTween.from = new Vector3(fromPoint.x, fromPoint.y, playerMarker.transform.localPosition.z);
                markerTween.to = new Vector3(toPoint.x, toPoint.y, playerMarker.transform.localPosition.z);
                markerTween.duration = 2f;
                markerTween.Reset();
                markerTween.Play(true);
			}
			else {
                // Places the marker on the node after the highest finished level. When that level
                // is at or beyond the highest-numbered node, the marker sits on that node instead.
                // The last played level becomes the centring target when it was below the highest
                // finished.
                int highestLevelID = 1;
                MapNode lastFinishedNode = null;
                foreach(MapNode m in nodes) {
                    if (m.levelID == HighestLevelFinished + 1) { playerMarker.transform.position = new Vector3(m.transform.position.x, m.transform.position.y, playerMarker.transform.position.z); }
                    if (m.levelID > highestLevelID) { highestLevelID = m.levelID; lastFinishedNode = m; if (HighestLevelFinished >= highestLevelID) { playerMarker.transform.position = new Vector3(m.transform.position.x, m.transform.position.y, playerMarker.transform.position.z); } }
                    if (SceneManager.Instance.LastLevelPlayed != -1) {
                        if (SceneManager.Instance.LastLevelPlayed != HighestLevelFinished) {
                            if (m.levelID == SceneManager.Instance.LastLevelPlayed) { nodeToCenterMapAround = m; }
                        }
                    }
                }
                if (lastFinishedNode != null && HighestLevelFinished == highestLevelID) { playerMarker.transform.position = new Vector3(lastFinishedNode.transform.position.x, lastFinishedNode.transform.position.y, playerMarker.transform.position.z); }
				MapBoardInput.TouchPanel.DisableTouch = false;
			}
			
			// Centres the map by moving it to minus the x of the marker, or of the replayed node
			// when one was chosen.
			if(nodeToCenterMapAround == null) {
                this.transform.localPosition = new Vector3((playerMarker.transform.localPosition.x * -1f), this.transform.localPosition.y, this.transform.localPosition.z);
			}
			else {
				Vector3 nodeToCenter = this.transform.InverseTransformPoint(nodeToCenterMapAround.transform.position);
				this.transform.localPosition = new Vector3((nodeToCenter.x * -1f), this.transform.localPosition.y, this.transform.localPosition.z);
			}
		}
	}

	private void Start() {
        UIRoot root = NGUITools.FindInParents<UIRoot>(this.gameObject);
        // Example: an activeHeight of 960 gives a mapWidth of 640.
        this.mapWidth = (4f / 6f) * root.activeHeight;

		this.package = SceneManager.Instance.CurrentPackage;
		
		// Only the master package starts on the saved map page. All others start on page 1.
		if (SceneManager.Instance.IsCurrentlyMaster) {
			this.currentPage = SaveData.CurrentMap;
		} else {
			this.currentPage = 1;
		}
		
		this.lastPage = this.package.numMapPages;
		this.GoToPage(this.currentPage);
		
		// Puts the start page's left edge at x 0: page 3 with width 640 gives -1280.
		this.transform.localPosition = new Vector3((this.currentPage - 1) * -this.mapWidth, 0f, 0f);
		this.plantMarker = true;

		AudioController.Main.PlayMusic("map_music", true);
		
		if (SaveData.Lives < SaveData.LIFE_MAXIMUM) {
			SingletonMonoBehaviour<NotificationManager>.Instance.ScheduleNotification(NotificationManager.NotificationType.FullLives);
		}
		
		// Give achievements to the player
		if (this.package.name == "MasterDK") {
			SingletonMonoBehaviour<AchievementManager>.Instance.ReportScores(SaveData.GetTotalStars(this.package), SaveData.TotalZombiesKilled, SaveData.TotalSniperShotsUsed, SaveData.TotalGrenadesUsed, SaveData.TotalBodyguardsUsed);	
		}
		
		SingletonMonoBehaviour<LoggingManager>.Instance.SendLogData(null);

		SingletonMonoBehaviour<ChartboostManager>.Instance.ShowInterstitial();
		SingletonMonoBehaviour<AdMobManager>.Instance.ShowBanner(GoogleMobileAds.Api.AdPosition.Bottom);
	}

	private void OnApplicationPause(bool paused) {
		if (!paused) {
			SingletonMonoBehaviour<ChartboostManager>.Instance.ShowInterstitial();
		}
	}

	private void GoToPage(int page) {
		for (var i = 0; i < this.package.numMapPages; i++) {
			// Compares a 0-based index with the 1-based page number. For page 3, indexes 2 to 5
			// stay enabled and all others are disabled.
			if (i - page > 2 || i - page < -1) {
				this.ToggleMap(i, false);
			} else {
				this.ToggleMap(i, true);
			}
		}
	}
	
	/// <summary>
	/// Returns -1 past the left limit, 1 past the right limit, and 0 inside the limits or before
	/// mapWidth is known.
	/// </summary>
	public int ShouldEdgeBounce() {
		return ShouldEdgeBounce(this.transform.localPosition);
	}
	
	public int ShouldEdgeBounce(Vector3 v3) {
		if (this.mapWidth == 0f) {
			return 0;
		}
		
		var xpos = v3.x;

		// The visible width assumes a view 960 units tall, and extraWidth is half the difference
		// between a page and that width. Example: width 640 on a 4:3 screen gives a visible width
		// of 1280 and an extraWidth of -320, so the left limit is x -320.
		float screenAspect = (float)Screen.width / (float)Screen.height;
		var visibleScreenWidth = screenAspect * 960f;

		var extraWidth = (this.mapWidth - visibleScreenWidth) / 2;
		
		if (xpos > extraWidth) {
			return -1;
		} else if (xpos < (this.package.numMapPages - 3) * -this.mapWidth - extraWidth) {
			return 1;
		} else {
			return 0;
		}
	}
	
	/// <summary>
	/// Uses the same two edges, but with edgeFactor times mapWidth as the overshoot. A factor of
	/// 0.25 with width 640 allows 160 units.
	/// </summary>
	public bool HardEdge(float edgeFactor) {
		if (this.mapWidth == 0f) {
			return false;
		}
		
		var xpos = this.transform.localPosition.x;
		
		return xpos > this.mapWidth * edgeFactor || xpos < (this.package.numMapPages - 3) * -this.mapWidth - edgeFactor * this.mapWidth;
	}
	
	/// <summary>
	/// Returns the left limit when currentPage is 1, and the right limit for any other page.
	/// </summary>
	public Vector3 SnapScreenPosition() {
		float screenAspect = (float)Screen.width / (float)Screen.height;
		var visibleScreenWidth = screenAspect * 960f;

		var extraWidth = (this.mapWidth - visibleScreenWidth) / 2;
		
		if (this.currentPage == 1) {
			return new Vector3(extraWidth, 0f, 0f);
		} else {
			return new Vector3((this.package.numMapPages - 3) * -this.mapWidth - extraWidth, 0f, 0f);
		}
	}
	
	/// <summary>
	/// Sets isAnimating, waits half a second, then tweens the map by shift units over 2 seconds,
	/// starting from its position at that moment.
	/// </summary>
	private IEnumerator ShiftPage(float shift)
    {
        this.isAnimating = true;
        yield return new WaitForSeconds(0.5f);
	
		Vector3 newPosition = new Vector3(this.gameObject.transform.localPosition.x + shift, this.gameObject.transform.localPosition.y, this.gameObject.transform.localPosition.z);

        rootMapTween.from = this.gameObject.transform.localPosition;
		rootMapTween.to = newPosition;
		rootMapTween.duration = 2f;
		rootMapTween.Reset();
        rootMapTween.Play(true);
    }
	
	/// <summary>
	/// Clears the flag that ShiftPage set and enables the pages around currentPage again.
	/// </summary>
	private void OnShifted()
    {
        this.isAnimating = false;
        this.GoToPage(this.currentPage);
    }
}
