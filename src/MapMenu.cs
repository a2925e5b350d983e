/*
 * Runs the map's drop-down menu. Toggling shows or hides the menu along with its overlay, and
 * refreshes the sound and music checkmarks each time it opens. The mute handlers flip 0/1 flags in
 * SaveData and log the new state; only the music flag is also pushed to MusicController here.
 * Pressing Escape in the Overworld scene with no popups open exits to the title scene.
 */
using UnityEngine;

public class MapMenu : MonoBehaviour {
    public GameObject dropMenu;
	public GameObject helpPanel;
	public GameObject overlay;
	public GameObject soundCheckmark;
	public GameObject musicCheckmark;

	private void Update() {
	  if(Input.GetKeyDown(KeyCode.Escape) && OverlayPopup.NoActivePopups && SingletonMonoBehaviour<SceneManager>.Instance.CurrentScene == "Overworld") {
	    ExitToMainMenu ();
		}
	}
	
	public void ToggleDropMenu() {
		// Toggling is ignored while an objective controller exists and has madness started or its
		// action lock set.
		if( ObjectiveController.Main != null )
		{
			if( ObjectiveController.Main.MadnessStarted || ObjectiveController.Main.ActionLock == true )
				return;
		}
		
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Drop-down Menu - Toggled", new string[] { "Toggle = " + ( !NGUITools.GetActive( dropMenu ) ? "Show" : "Hide" ) } );
		// The overlay takes the menu's new state, computed from the menu before the next line
		// flips it; swapping these two lines would invert the overlay.
		NGUITools.SetActive( overlay, !NGUITools.GetActive( dropMenu ) );
        NGUITools.SetActive( dropMenu, !NGUITools.GetActive( dropMenu ) );
		
		// update the menu
		if ( NGUITools.GetActive( dropMenu ) ) {
			ToggleSoundCheckmark();
			ToggleMusicCheckmark();
		}
    }
	
	void ToggleSoundCheckmark () {
		// A checkmark is shown when the matching flag equals 1, meaning muted.
		NGUITools.SetActive( soundCheckmark, SaveData.SoundMuted == 1 );
	}
	
	void ToggleMusicCheckmark () {
		NGUITools.SetActive( musicCheckmark, SaveData.MusicMuted == 1 );
	}
	
	void MuteSound () {
		if ( SaveData.SoundMuted == 0 ) {
			SaveData.SoundMuted = 1;
		}
		else {
			SaveData.SoundMuted = 0;
		}
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Drop-down Menu - Mute Sound Toggled", new string[] { "Toggle = " + ( SaveData.SoundMuted == 1 ? "Muted" : "Unmuted" ) } );
		
		ToggleSoundCheckmark();		
	}
	
	void MuteMusic ()
	{
		if ( SaveData.MusicMuted == 0 ) {
			SaveData.MusicMuted = 1;
		}
		else {
			SaveData.MusicMuted = 0;
		}
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Drop-down Menu - Mute Music Toggled", new string[] { "Toggle = " + ( SaveData.MusicMuted == 1 ? "Muted" : "Unmuted" ) } );

		MusicController.Main.Mute( SaveData.MusicMuted == 1 );
		ToggleMusicCheckmark();
	}

	void ToggleHelp() {
		NGUITools.SetActive( helpPanel, !NGUITools.GetActive( helpPanel ) );
		if ( NGUITools.GetActive( helpPanel ) )
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Drop-down Menu - Help Clicked" );
			helpPanel.GetComponent<TutorialPanel>().GotoPage( 0 );
		}
		// Ends by toggling the menu, so choosing help from the open menu also closes it.
		ToggleDropMenu();
	}
	
	void ExitToMainMenu () {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Drop-down Menu - Exit Clicked" );
		SingletonMonoBehaviour<AdMobManager>.Instance.HideBanner();
		SingletonMonoBehaviour<SceneManager>.Instance.LastLevelPlayed = -1; // reset the map animations
		SingletonMonoBehaviour<SceneManager>.Instance.LoadLevel("TitleScene");
		// Also closes the drop-down menu after the title scene load is requested.
		ToggleDropMenu();
	}
}
