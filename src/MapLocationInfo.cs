/*
 * Drives the level info panel on the map. ShowPanel fills the title, earned stars, next target and
 * power-up counts from SaveData for the level given through LevelData, then may show the
 * leaderboard and move the ad banner to the top. The next target is a star goal, or, for a
 * connected Facebook user who already has stars, a friend's score fetched by a coroutine that
 * polls the leaderboard. Power-up counts refresh whenever SaveData raises its change event while
 * the panel is enabled. DismissPanel reverses the leaderboard and banner changes and drops the
 * picture callback. PlayLevel loads the level scene only when lives remain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapLocationInfo : MonoBehaviour {

    public GameObject           panel;
    public GameObject           star1;
    public GameObject           star2;
    public GameObject           star3;
	public GameObject			powerUpObject1;
	public GameObject			powerUpObject2;
	public GameObject			powerUpObject3;
	public GameObject			powerUpTitle;
	public GameObject			powerUpAdd1;
	public GameObject			powerUpAdd2;
	public GameObject			powerUpAdd3;
	public UILabel				powerUpQty1;
	public UILabel				powerUpQty2;
	public UILabel				powerUpQty3;
    public UILabel              levelLabel;
    public GameObject           starTarget;
    public UILabel              starTargetValue;
    public GameObject           facebookTarget;
    public UILabel              facebookTargetValue;
    public UITexture            facebookTargetAvatar;
	public PopupMenu			popupMenu;
	
	/// <summary>
	/// Must be assigned through LevelData before ShowPanel or PlayLevel run, since both read it
	/// directly.
	/// </summary>
	private PuzzleData			mLevelData;
	/// <summary>
	/// The friend whose picture callback is registered; kept so the callback can be removed on
	/// dismiss or destroy.
	/// </summary>
	private FacebookUser		nextFacebookTarget;
	
	public PuzzleData LevelData
	{
		get { return mLevelData; }
		set { mLevelData = value; }
	}

    // Use this for initialization
    void Start () {
    }
	
	void OnDestroy()
	{
		if (nextFacebookTarget != null)
		{
			nextFacebookTarget.RemoveCallback( LoadedPicture );
			nextFacebookTarget = null;
		}
	}
	
	void OnEnable()
	{
		// Subscribed only while enabled and paired with the unsubscribe in OnDisable, so an
		// inactive panel gets no updates.
		SaveData.OnSaveDataChanged += OnSaveDataChanged;
	}
	
	void OnDisable()
	{
		SaveData.OnSaveDataChanged -= OnSaveDataChanged;
	}
	
	void OnSaveDataChanged()
	{
		// Each label shows the stored count for one power-up ID. ShowPanel also calls this
		// directly, so counts are current when the panel opens.
		powerUpQty1.text = SaveData.GetPowerUpInventory( "pu_game_hammer" ).ToString();
		powerUpQty2.text = SaveData.GetPowerUpInventory( "pu_game_grenade" ).ToString();
		powerUpQty3.text = SaveData.GetPowerUpInventory( "pu_game_reinforce" ).ToString();
	}

    public void ShowPanel() {
        NGUITools.SetActive( panel.gameObject, true );
		
		// determine the current state of the level
		int highScore = SaveData.GetScore( mLevelData );
		int stars = SaveData.GetStars( mLevelData );
		
		// set the level title
		levelLabel.text = "LEVEL " + mLevelData.Level;
		
		// Both targets start hidden and blank so values from a previously shown level don't
		// linger; the branches below re-enable at most one.
		NGUITools.SetActive( starTarget, false );
		starTargetValue.text = string.Empty;
		NGUITools.SetActive( facebookTarget, false );
		facebookTargetValue.text = string.Empty;
		
		// create the star target
		if ( stars == 0 )	// no stars earned
		{
			NGUITools.SetActive( starTarget, true );
			// No stars shows the first goal. With 1 star it shows StarGoals[1], with 2 stars
			// StarGoals[2], and with 3 or more the player's own high score.
			starTargetValue.text = mLevelData.StarGoals[0].ToString();
		}
		else if ( SingletonMonoBehaviour<FacebookManager>.Instance.Connected )	// has stars, is using facebook
		{
			// The friend target stays hidden until the coroutine finds leaderboard data for it.
			StartCoroutine( LeaderboardInfo() );
		}
		else	// has stars, not using facebook
		{
			NGUITools.SetActive( starTarget, true );
	        if (stars == 1)
	        {
	            starTargetValue.text = mLevelData.StarGoals[1].ToString();
	        }
	        else if (stars == 2)
	        {
	            starTargetValue.text = mLevelData.StarGoals[2].ToString();
	        }
	        else
	        {
	            starTargetValue.text = highScore.ToString();
	        }
		}
        NGUITools.SetActive( star1, ( stars >= 1 ) );
        NGUITools.SetActive( star2, ( stars >= 2 ) );
        NGUITools.SetActive( star3, ( stars >= 3 ) );
		
		// hide power-ups for the tutorial
        NGUITools.SetActive( powerUpTitle, mLevelData.Package.name != "MasterDK" || !( mLevelData.Level < PowerUps.LEVEL_REQ_HAMMER ) );
        // Outside the MasterDK package every power-up slot shows. Inside it, each slot appears
        // only from its required level on; for example, the hammer hides while Level is below
        // LEVEL_REQ_HAMMER.
        NGUITools.SetActive( powerUpObject1, mLevelData.Package.name != "MasterDK" || !( mLevelData.Level < PowerUps.LEVEL_REQ_HAMMER ) );
        NGUITools.SetActive( powerUpObject2, mLevelData.Package.name != "MasterDK" || !( mLevelData.Level < PowerUps.LEVEL_REQ_GRENADE ) );
        NGUITools.SetActive( powerUpObject3, mLevelData.Package.name != "MasterDK" || !( mLevelData.Level < PowerUps.LEVEL_REQ_REINFORCE ) );
		OnSaveDataChanged();
		
		// show the leaderboard for this level
		if ( SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.ReadyAndIdle ||
			 SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.Syncing )
		{
			LeaderboardPanel.Main.Show( mLevelData );
			// The banner moves to the top only if the leaderboard actually became visible;
			// DismissPanel moves it back to the bottom.
			if (LeaderboardPanel.Main.IsVisible) {
				SingletonMonoBehaviour<AdMobManager>.Instance.ShowBanner( GoogleMobileAds.Api.AdPosition.Top );
			}
		}
	}
		
	IEnumerator LeaderboardInfo()
	{
		// Polls once per frame until a next target exists, and gives up if the panel was closed
		// meanwhile so nothing fills a hidden panel.
		while (!LeaderboardPanel.Main.HasNextTargetData)
		{
			yield return new WaitForEndOfFrame();
			
			// if the panel is hidden, stop waiting
			if ( !NGUITools.GetActive( panel ) ) {
				yield break;
			}
		}
		NGUITools.SetActive( facebookTarget, true );
		
		// Stored before the callback is registered, so OnDestroy and DismissPanel can unregister
		// it.
		nextFacebookTarget = LeaderboardPanel.Main.NextFacebookTarget;
		nextFacebookTarget.LoadPicture( LoadedPicture );
		facebookTargetValue.text = LeaderboardPanel.Main.NextFacebookScore.ToString();
	}
	
	void LoadedPicture(Texture2D picture)
	{
		facebookTargetAvatar.mainTexture = picture;
	}

    public void DismissPanel() {
		if (LeaderboardPanel.Main.IsVisible) {
			LeaderboardPanel.Main.Hide();
			SingletonMonoBehaviour<AdMobManager>.Instance.ShowBanner( GoogleMobileAds.Api.AdPosition.Bottom );
		}
		if (nextFacebookTarget != null)
		{
			nextFacebookTarget.RemoveCallback( LoadedPicture );
			nextFacebookTarget = null;
		}
        OverlayPopup.Dismiss( panel );
    }
	
	void PlayLevel() {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Location Panel - Play Clicked", new string[] {
			"Level = " + mLevelData.Level.ToString(),
			"Lives = " + SaveData.Lives.ToString() } );
			
		// With no lives, the get-more-lives popup opens and this panel closes instead of loading
		// the level.
		if ( SaveData.Lives > 0 ) {
			SingletonMonoBehaviour<AdMobManager>.Instance.HideBanner();
			SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData = this.mLevelData;
			// Clears LastLevelPlayed before the scene load; MapNode compares this value with node
			// IDs when choosing unlock animations.
			SingletonMonoBehaviour<SceneManager>.Instance.LastLevelPlayed = -1;
			SingletonMonoBehaviour<SceneManager>.Instance.LoadLevel( "LevelScene" );
				
		}
		else {
			popupMenu.ShowGetMoreLives();
			DismissPanel();
		}
    }
	
	/// <summary>
	/// The three click handlers differ only in the logged title and the power-up type passed to
	/// BuyPowerUp.
	/// </summary>
	void PowerUpClicked1()
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Location Panel - Buy Power-up Clicked", new string[] {
			"Power-up = " + M3GameData.Main.powerupHammerTitle } );
		BuyPowerUp( PowerUps.Type.GameHammer );
	}
	
	void PowerUpClicked2()
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Location Panel - Buy Power-up Clicked", new string[] {
			"Power-up = " + M3GameData.Main.powerupGrenadeTitle } );
		BuyPowerUp( PowerUps.Type.GameGrenade );
	}
	
	void PowerUpClicked3()
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Location Panel - Buy Power-up Clicked", new string[] {
			"Power-up = " + M3GameData.Main.powerupBodyguardTitle } );
		BuyPowerUp( PowerUps.Type.GameReinforce );
	}
	
	void BuyPowerUp( PowerUps.Type type ) {
		BuyPowerUpPopup.ShowPowerUpPurchase( type );
    }
}
