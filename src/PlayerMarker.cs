using UnityEngine;

/// <summary>
/// Shows the player's marker on the map, switching between a default picture and the user's
/// Facebook picture, and moves it by snapping or by a one-second eased tween. While Facebook is
/// ready and idle, each marker requests the picture once and swaps it in when it arrives; otherwise
/// the default picture shows.
/// </summary>
public class PlayerMarker : MonoBehaviour {
    public GameObject defaultPicture;
	public UITexture facebookTexture;
	
	private bool pictureRequested = false;
	/// <summary>
	/// Static, so one loaded picture is shared by every marker instance.
	/// </summary>
	private static Texture2D pictureTexture = null;
	
	private void Update() {
		if ( SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.ReadyAndIdle ) {
			if ( !pictureRequested ) {
				SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser.LoadPicture( LoadedPicture );
				pictureRequested = true;
			}
			if ( pictureTexture != null ) {
				NGUITools.SetActive( defaultPicture, false );
				NGUITools.SetActive( facebookTexture.gameObject, true );
				// Reassigns the texture only when it changed, since this runs every frame.
				if ( facebookTexture.mainTexture != pictureTexture ) {
					facebookTexture.mainTexture = pictureTexture;
				}
			}
		}
		else {
			NGUITools.SetActive( defaultPicture, true );
			NGUITools.SetActive( facebookTexture.gameObject, false );
		}
	}
	
	private void OnDestroy()
	{
		// Only a marker that registered a callback removes it.
		if (pictureRequested)
		{
	        SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser.RemoveCallback(LoadedPicture);
		}
	}
	
	private void LoadedPicture(Texture2D picture)
	{
		pictureTexture = picture;
	}
	
	public void SnapToPoint(Vector3 targetPosition)
    {
		transform.localPosition = targetPosition;
    }
    
    public void MoveToPoint(Vector3 targetPosition)
    {
        TweenPosition tween = TweenPosition.Begin(gameObject, 1f, targetPosition );
		tween.method = UITweener.Method.EaseInOut;
		tween.delay= 0f;
		tween.style = UITweener.Style.Once;
    }
		
	void PlayerAvatarClicked()
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Map Screen - Player Avatar Clicked" );
		// Clicking the avatar starts a login; the callback only logs an event.
		SingletonMonoBehaviour<FacebookManager>.Instance.Login( () => {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Map Screen - Logged Into Facebook" );
		});
	}
}
