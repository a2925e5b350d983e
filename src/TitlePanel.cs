/*
 * Title screen that holds back the play button until two startup tasks finish: the Google Play
 * expansion check and the MasterDK package update check. Start launches both, marking the
 * expansion check done at once in debug builds, and Update polls the two flags each frame to swap
 * the loading label for the play button. DownloadPackage waits for the expansion check before
 * downloading, then sets the package on SceneManager. Update also drives the Facebook login button
 * and answers Escape with a quit confirmation.
 */
using UnityEngine;
using System.Collections;

public class TitlePanel : MonoBehaviour
{
	private bool fbFriendsReady;
	private bool fbPictureReady;
	
	public GameObject playButton;
	public GameObject settingsPanel;
	public GameObject facebookButton;
	
	public UILabel downloadLabel;
	
	public GameObject cheatButtonPrefab;
	public GameObject cheatMenuPrefab;
	
	private bool googlePlayUpdatesFinished = false;
	private bool packageUpdatesFinished = false;
	
	void Start ( )
	{
		if(Debug.isDebugBuild)
		{
			// Debug builds add a cheat button and menu as siblings of this panel, with the
			// button's message target set to the menu.
			GameObject cheatButton = NGUITools.AddChild(transform.parent.gameObject, cheatButtonPrefab);
			GameObject cheatMenu = NGUITools.AddChild(transform.parent.gameObject, cheatMenuPrefab);
			cheatButton.GetComponent<UIButtonMessage>().target = cheatMenu;
		}
		// GameLaunched is kept on SceneManager rather than here, so the first Start logs a launch
		// and later visits log a return.
		if(!SingletonMonoBehaviour<SceneManager>.Instance.GameLaunched)
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Game Launched");
			SingletonMonoBehaviour<SceneManager>.Instance.GameLaunched = true;
		}
		else
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Returned to Title Screen");
		}

		downloadLabel.text = "LOADING";
		if(!Debug.isDebugBuild)
		{
			StartCoroutine(CheckAndDownloadGooglePlayUpdates());
		}
		else
		{
			googlePlayUpdatesFinished = true;
		}
		
		SingletonMonoBehaviour<ResourceManager>.Instance.Refresh();

		SingletonMonoBehaviour<PuzzlePackageManager>.Instance.CheckAllPackages();
		
		// When no update is needed, only packageUpdatesFinished is set; SceneManager's current and
		// master packages are set only after a download.
		SingletonMonoBehaviour<PuzzlePackageManager>.Instance.CheckPackageUpdate("MasterDK", (updateRequired) => {
			if(updateRequired)
			{
				StartCoroutine(DownloadPackage());
			}
			else
			{
				packageUpdatesFinished = true;
			}
		});
	}
	
	void Update ( )
	{
		// The loading label shows while either flag is false, and the play button shows only when
		// both are true, so a stalled task keeps the player on this screen.
		NGUITools.SetActive(downloadLabel.gameObject, !googlePlayUpdatesFinished || !packageUpdatesFinished);
		NGUITools.SetActive(playButton, googlePlayUpdatesFinished && packageUpdatesFinished);
		// The Facebook button is hidden while Facebook is uninitialized or authorizing, or the
		// network is down; otherwise it shows only when not yet authorized.
		if(SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.NotInitialized || 
		   SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.Authorizing || 
		   !SingletonMonoBehaviour<WebServiceManager>.Instance.HasValidNetworkConnection(false))
		{
			NGUITools.SetActive(this.facebookButton, false);
		}
		else
		{
			NGUITools.SetActive(this.facebookButton, SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.NotAuthorized);
		}

		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape opens the quit confirmation only when no overlay popup is already open, so it
			// never stacks over one.
			if(OverlayPopup.NoActivePopups)
			{
				GenericPopup.ShowConfirmation("Quit?", "Are you sure you want to quit?", () => {
					Application.Quit();
				});
			}
		}
	}

	/// <summary>
	/// A null expansion path shows a storage message and quits after three seconds, leaving
	/// googlePlayUpdatesFinished false. If either OBB path is missing, FetchOBB is called one frame
	/// later, and the flag is set right after that call without waiting for a download to finish.
	/// </summary>
	IEnumerator CheckAndDownloadGooglePlayUpdates ( )
	{
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		
		if (expPath == null) 
		{
			downloadLabel.text = "NOT ENOUGH STORAGE";
			yield return new WaitForSeconds(3f);
			
			Application.Quit();
		}
		else 
		{
			string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			string patchPath = GooglePlayDownloader.GetPatchOBBPath(expPath);
			
			if (mainPath == null || patchPath == null) 
			{
				yield return new WaitForEndOfFrame();

				GooglePlayDownloader.FetchOBB();
			}
			googlePlayUpdatesFinished = true;
		}
	}
	
	IEnumerator DownloadPackage ()
	{
		// Polls each frame until the expansion check sets its flag, so the package download never
		// starts before that check.
		while(!googlePlayUpdatesFinished)
		{
			yield return new WaitForEndOfFrame();
		}
		
		PackageDownload download = SingletonMonoBehaviour<PuzzlePackageManager>.Instance.DownloadPackage("MasterDK");
		
		while(!download.IsDone)
		{
			// Progress is a fraction shown as a rounded whole percent, so 0.437 displays UPDATING:
			// 44%.
			downloadLabel.text = "UPDATING: " + (download.Progress * 100).ToString("0") + "%";
			yield return new WaitForEndOfFrame();
		}
		
		downloadLabel.text = "FINISHED!";
		
		// One frame passes with FINISHED! shown before the play button can appear.
		yield return new WaitForEndOfFrame();
		
		packageUpdatesFinished = true;

		SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage = PuzzlePackageManager.GetPackageByName("MasterDK");
		SingletonMonoBehaviour<SceneManager>.Instance.MasterPackage = SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage;
	}

	void TransitionToMap ( )
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Play Clicked");
		SingletonMonoBehaviour<SceneManager>.Instance.LoadLevel("Overworld");
	}
	
	void ToggleSettings ( )
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Settings Clicked");
		NGUITools.SetActive(this.settingsPanel, !NGUITools.GetActive(this.settingsPanel));
	}

	void FacebookConnect ( )
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Facebook Clicked");
		SingletonMonoBehaviour<FacebookManager>.Instance.Login(() => {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Title Screen - Logged Into Facebook");
		});
	}
}
