/*
 * Results screen after a level. SetMessage picks the success or fail view, SetStars animates up to
 * three stars against the star goals and may reveal a share button, and ShowProgress fills the
 * objective cell. Buttons then retry, return to the map, rate, share or open the leaderboard.
 * While a successful result is still animating, requiresSkip is true and any button first calls
 * SkipAnimation, which ends the star coroutine at once and also skips the loot panel's animation.
 * The leaderboard opens only from a LoggingManager callback, which OnDestroy cancels.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using System.Collections;

public class ResultsPanel : MonoBehaviour 
{
	public GameObject successObject;
	public GameObject failObject;
	public UILabel levelLabel;
	public UILabel scoreLabel;
	public UILabel needLabel;
	
	public GameObject star1, star2, star3;
	public Objective objectiveCell;
	public GameObject noLivesPopup;
	public GameObject rateButton;
	public GameObject shareButton;
	
	public UILabel lootLabel;

	public LootPanel lootPanel;

	
	/// <summary>
	/// Set only by SkipAnimation; the AnimateStars wait loops check it each frame to show the
	/// remaining earned stars immediately and stop.
	/// </summary>
	private bool skipAnimation;
	/// <summary>
	/// True from a successful SetMessage until the star coroutine ends or SkipAnimation runs; it
	/// stays false on failure, so failed results never log a skip.
	/// </summary>
	private bool requiresSkip;
	
	private bool mSuccess;
	/// <summary>
	/// Score kept by SetStars for the share text; it stays 0 if SetStars returned early.
	/// </summary>
	private int shareScore;
	
	/// <summary>
	/// When true, AnimateStars waits an extra 3.5 seconds after the stars before clearing
	/// requiresSkip, so buttons pressed in that window still call SkipAnimation.
	/// </summary>
	public bool waitForLoot = false;
	
	/// <summary>
	/// Rate and share start hidden: SetMessage shows rate only on success, and SetStars shows share
	/// only for a new three-star best.
	/// </summary>
	void Awake ( )
	{
		NGUITools.SetActive(rateButton, false);
		NGUITools.SetActive(shareButton, false);
	}

	/// <summary>
	/// Cancels the OnSendLogData callback registered by ShowLeaderboard, in case logging completes
	/// after this panel is gone.
	/// </summary>
	void OnDestroy()
	{
		SingletonMonoBehaviour<LoggingManager>.Instance.CancelCallback(OnSendLogData);
	}

	/// <summary>
	/// Dismissing the popup goes through ReturnToMap rather than ReturnToMapSuccess, so no review
	/// check runs.
	/// </summary>
	void OnPopupDismissed() {
		ReturnToMap();
	}
	
	public void ShowLeaderboard()
	{
		SingletonMonoBehaviour<LoggingManager>.Instance.SendLogData(OnSendLogData);
	}
	
	/// <summary>
	/// The success flag is ignored. The leaderboard opens only while Facebook is ReadyAndIdle or
	/// Syncing, and the top banner appears only if the leaderboard actually became visible.
	/// </summary>
	void OnSendLogData(bool success)
	{
		if(SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.ReadyAndIdle || SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.Syncing)
		{
			LeaderboardPanel.Main.Show(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData);
			
			if(LeaderboardPanel.Main.IsVisible)
			{
				SingletonMonoBehaviour<AdMobManager>.Instance.ShowBanner(AdPosition.Top);
			}
		}
	}

	/// <summary>
	/// Success shows the success view and rate button and sets requiresSkip; failure only shows the
	/// fail view. Both set the level label and show a bottom banner, which Retry hides before
	/// reloading.
	/// </summary>
	public void SetMessage ( bool success )
	{
		mSuccess = success;
		if ( success )
		{
			NGUITools.SetActive(successObject, true);
			NGUITools.SetActive(rateButton, true);
			requiresSkip = true;
		}
		else
		{
			NGUITools.SetActive(failObject, true);
		}
		levelLabel.text = "LEVEL "+SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level;
		SingletonMonoBehaviour<AdMobManager>.Instance.ShowBanner(AdPosition.Bottom);

	}
	
	public void SetStars (int score, int[] starGoals)
	{
		// With fewer than three goals there are no stars, no share button and no shareScore. Goals
		// are indexed 0 to 2 as star one to three.
		if(starGoals.Length < 3)
		{
			return;
		}

		shareScore = score;
		StartCoroutine(AnimateStars(score, starGoals));

		// Share appears only for a three-star score that beats the saved best. With goals
		// {100,200,300} and score 350, a saved 320 shows it, a saved 400 does not, and a package
		// or level with no saved score shows it.
		if(score >= starGoals[2])
		{
			if(!SaveData.packageSaveData.ContainsKey(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Package.name) || 
			   !SaveData.packageSaveData[SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Package.name].LevelScores.ContainsKey(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level) ||
			   score > SaveData.packageSaveData[SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Package.name].LevelScores[SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level])
			{
				NGUITools.SetActive(shareButton, true);
			}
		}
	}
	
	
	/// <summary>
	/// Star one appears at once; stars two and three each wait a little over half a second, counted
	/// down with deltaTime at end of frame. A skip during a wait shows every earned star not yet
	/// shown and ends without reaching the requiresSkip reset, which SkipAnimation has already
	/// cleared.
	/// </summary>
	IEnumerator AnimateStars(int score, int[] starGoals)
	{
		if(score >= starGoals[0])
		{
			EnableStar(star1);
		}

		if(score >= starGoals[1])
		{
			float time = 0.5f;
			while(time >= 0f)
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
				if(skipAnimation)
				{
					EnableStar(star2);
					if(score >= starGoals[2]) EnableStar(star3);
					yield break;
				}
			}
			
			EnableStar(star2);
		}

		if(score >= starGoals[2])
		{
			float time = 0.5f;
			while(time >= 0f)
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
				if(skipAnimation)
				{
					EnableStar(star3);
					yield break;
				}
			}
			
			EnableStar(star3);
		}

		if(waitForLoot)
		{
			yield return new WaitForSeconds(3.5f);
		}

		requiresSkip = false;
	}
	
	/// <summary>
	/// Each star needs an Animator with a state named star_grow; the earned sound plays once per
	/// star shown.
	/// </summary>
	void EnableStar(GameObject star)
	{
		NGUITools.SetActive(star, true);
		
		Animator starAnimator = star.GetComponent<Animator>();
		starAnimator.Play("star_grow");
		
		AudioController.Main.PlaySound("star_earned");
	}
	
	/// <summary>
	/// Every unfinished objective reloads the same single cell, so with several unfinished the last
	/// one in card order stays shown; finished objectives leave the cell untouched.
	/// </summary>
	public void ShowProgress(PuzzleCard card)
	{
		foreach(PuzzleObjective objective in card.objectives)
		{
			if(objective.progress < objective.goal)
			{
				objectiveCell.Reset();
				objectiveCell.LoadModel(objective);
				objectiveCell.Score = objective.progress;
			}
		}
	}

	public void SetLootMessage(string loot)
	{
		lootLabel.text = "You found a " + loot;
	}

	/// <summary>
	/// Lives are refreshed before the check. With lives left, the banner is hidden and LevelScene
	/// reloads; otherwise the no-lives popup opens and the panel stays.
	/// </summary>
	void Retry()
	{
		if(requiresSkip)
		{
			SkipAnimation();
		}
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Retry Clicked", "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Result = "+(mSuccess ? "Success":"Fail"));
		SaveData.UpdateLives();
		if(SaveData.Lives > 0)
		{
			SingletonMonoBehaviour<AdMobManager>.Instance.HideBanner();
			SingletonMonoBehaviour<SceneManager>.Instance.LoadLevel("LevelScene");
		}
		else
		{
			NGUITools.SetActive(noLivesPopup, true);
		}
	}
	
	void ReturnToMap()
	{
		if(requiresSkip)
		{
			SkipAnimation();
		}
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Return to Map Clicked", "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Result = Fail");
		SingletonMonoBehaviour<SceneManager>.Instance.LoadLevel("Overworld");
	}
	
	void ReturnToMapSuccess()
	{
		if(requiresSkip)
		{
			SkipAnimation();
		}
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Return to Map Clicked", "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Result = Success");
		SaveData.CheckAndAskForReview();
		SingletonMonoBehaviour<SceneManager>.Instance.LoadLevel("Overworld");
	}
	
	void Rate()
	{
		if(requiresSkip)
		{
			SkipAnimation();
		}
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Rate Clicked", "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level);
		SaveData.AskForReview();
	}
	
	/// <summary>
	/// When Facebook is NotAuthorized, it logs in first and shares from the login callback; any
	/// other state shares at once with the same text built from shareScore.
	/// </summary>
	void Share()
	{
		if(requiresSkip)
		{
			SkipAnimation();
		}
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Share Clicked", "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level);
		if(SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.NotAuthorized)
		{
			SingletonMonoBehaviour<FacebookManager>.Instance.Login(() => {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Logged Into Facebook");
				SingletonMonoBehaviour<FacebookManager>.Instance.Share("I just scored "+shareScore+" points on level "+SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level+"!");
			});
		}
		else
		{
			SingletonMonoBehaviour<FacebookManager>.Instance.Share("I just scored "+shareScore+" points on level "+SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level+"!");
		}
	}
	
	/// <summary>
	/// First step of every button while animating; clearing requiresSkip here keeps later buttons
	/// from logging a second skip.
	/// </summary>
	void SkipAnimation() 
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Skipped Animation", "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level);
		requiresSkip = false;
		skipAnimation = true;
		lootPanel.SkipAnimation();
	}
}
