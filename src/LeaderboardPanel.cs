/*
 * Slides a friends' leaderboard panel on screen for one level and fetches the leaderboard from the
 * web service once the slide has finished. It then fills a scrolling grid with one cell per entry.
 * While filling, it records the horizontal offset of the player's own cell for the Me button. It
 * also picks the entry listed just before the player as the next target and latches that choice
 * until the next response or Hide. Hide slides the panel off, destroys the cells and deactivates the object.
 */
using UnityEngine;

public class LeaderboardPanel : MonoBehaviour
{
    public GameObject cellPrefab;
    public UIGrid gridRoot;
    public UIDraggablePanel dragPanel;

    private PuzzleData levelData;
    /// <summary>
    /// Summed width of the other users' cells listed ahead of the player's cell; OnClickMe scrolls
    /// to its negative.
    /// </summary>
    private float mePosition;
    /// <summary>
    /// Set when the player's own entry is reached while filling; each response and Hide clear it.
    /// </summary>
    private bool hasNextTargetData = false;
    
    private FacebookUser nextFacebookTarget;
    private int nextFacebookScore = 0;

    public bool IsVisible
    {
        get { return NGUITools.GetActive(this.gameObject); }
    }

    public bool HasNextTargetData
    {
        get { return hasNextTargetData; }
    }

    public FacebookUser NextFacebookTarget
    {
        get { return nextFacebookTarget; }
    }

    public int NextFacebookScore
    {
        get { return nextFacebookScore; }
    }

    private static LeaderboardPanel instance = null;
    /// <summary>
    /// Lazily finds the panel under the first camera on the GUI layer. The search includes inactive
    /// objects because the panel is deactivated while hidden. Awake overwrites this with whichever
    /// panel wakes.
    /// </summary>
    public static LeaderboardPanel Main
    {
        get
        {
            if(instance == null)
            {
                foreach(Camera camera in Camera.allCameras)
                {
                    if(camera.gameObject.layer == LayerMask.NameToLayer("GUI"))
                    {
                        instance = camera.GetComponentsInChildren<LeaderboardPanel>(true)[0];
                        break;
                    }
                }
            }

            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (this == instance)
        {
            instance = null;
        }

        // Cancels a pending leaderboard request so its callback does not run against a destroyed
        // panel.
        SingletonMonoBehaviour<WebServiceManager>.Instance.CancelRequest(HandleLeaderboardResponse);
    }

    private void OnClickMe()
    {
        SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Leaderboard Panel - Me Clicked", "Level = " + levelData.Level, "Player's Score = " + SaveData.GetScore(levelData));
        // Moving the draggable panel to minus mePosition brings the player's cell to the grid
        // origin. For example, two 120-wide cells ahead of the player give mePosition 240 and a
        // target x of -240.
        SpringPanel.Begin(dragPanel.gameObject, new Vector3(-mePosition, dragPanel.transform.localPosition.y, dragPanel.transform.localPosition.z), 13.0f); // Speed doesn't seem to be right unless super-high
    }

    private void OnClickNumberOne()
    {
        SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Leaderboard Panel - Number One Clicked", "Level = " + levelData.Level, "Player's Score = " + SaveData.GetScore(levelData));
        // Zero x returns the scroll to the first cell in the grid.
        SpringPanel.Begin(dragPanel.gameObject, new Vector3(0, dragPanel.transform.localPosition.y, dragPanel.transform.localPosition.z), 13.0f); // Speed doesn't seem to be right unless super-high
    }

    public void Show(PuzzleData levelData)
    {
        NGUITools.SetActive(this.gameObject, true);
        this.levelData = levelData;

        // Slides up to y -385 over half a second. The request waits for OnTweenFinished, so cells
        // are built only after the panel has arrived.
        TweenPosition tween = TweenPosition.Begin(this.gameObject, 0.5f, new Vector3(this.transform.localPosition.x, -385.0f, this.transform.localPosition.z));
        tween.onFinished = OnTweenFinished;
    }

    private void OnTweenFinished(UITweener tween)
    {
        SingletonMonoBehaviour<WebServiceManager>.Instance.SendRequest("Facebook", "GetLeaderboard", new GetLeaderboardData(levelData), HandleLeaderboardResponse);
    }

    private void HandleLeaderboardResponse(bool success, WebServiceResponse data)
    {
        if (!success)
        {
            return;
        }

        dragPanel.ResetPosition();

        // Entries are read in the order the response lists them, and the next-target choice below
        // depends on that order.
        WebServiceResponse entries = data["response"]["content"]["content"];

        float currentPosition = 0.0f;
        mePosition = 0.0f;
        // mePosition and the target restart for each response, and so does the latch.
        nextFacebookTarget = null;
        hasNextTargetData = false;

        foreach (WebServiceResponse entry in entries)
        {
            // The player's own entry is left out while the locally saved score for this level is
            // zero or less.
            if (entry["facebook_id"].StringValue == SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser.Id && SaveData.GetScore(levelData) <= 0)
            {
                continue;
            }

            GameObject cell = NGUITools.AddChild(gridRoot.gameObject, cellPrefab);
            LeaderboardCell leaderboardCell = cell.GetComponent<LeaderboardCell>();

            // A null result from Populate leads to the cell being destroyed below, so only entries
            // tied to a user stay in the grid.
            FacebookUser target = leaderboardCell.Populate(entry["rank"].IntValue, entry["value"].IntValue, entry["facebook_id"].StringValue);
            if(target != null)
            {
                if(target == SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser)
                {
                    mePosition = currentPosition;
                    // Reaching the player latches the target: it stays the last other user listed
                    // before the player, or the player itself when no one comes first. Example:
                    // entries A, B, Me give target B with B's score.
                    if (!hasNextTargetData)
                    {
                        if (nextFacebookTarget == null)
                        {
                            nextFacebookTarget = target;
                            nextFacebookScore = entry["value"].IntValue;
                        }
                        hasNextTargetData = true;
                    }
                }
                else
                {
                    // Only other users' cells advance the offset, so mePosition is the total width
                    // of the cells listed ahead of the player.
                    currentPosition += NGUIMath.CalculateRelativeWidgetBounds(leaderboardCell.transform).size.x;
                    // Until the player is reached, each other user overwrites the candidate, which
                    // leaves the one just before the player.
                    if (!hasNextTargetData)
                    {
                        nextFacebookTarget = target;
                        nextFacebookScore = entry["value"].IntValue;
                    }
                }
            }
            else
            {
                NGUITools.Destroy(leaderboardCell.gameObject);
            }
        }

        // The grid is laid out after all cells are added, then the scroll is reset to fit the new
        // content.
        gridRoot.Reposition();
        dragPanel.ResetPosition();
    }

    public void Hide()
    {
        // Clearing the latch lets the next Show pick a new target.
        hasNextTargetData = false;

        TweenPosition tween = TweenPosition.Begin(this.gameObject, 0.5f, new Vector3(this.transform.localPosition.x, -685.0f, this.transform.localPosition.z));
        tween.onFinished = ((UITweener resultTween) =>
            {
                // Cells are destroyed only after the slide-out to y -685 finishes, so the list
                // stays visible while it moves.
                foreach(LeaderboardCell cell in gridRoot.GetComponentsInChildren<LeaderboardCell>())
                {
                    NGUITools.Destroy(cell.gameObject);
                }

                NGUITools.SetActive(this.gameObject, false);
            });
    }
}
