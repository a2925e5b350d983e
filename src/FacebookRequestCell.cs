/*
 * Displays one incoming app request in the requests popup. A button click sends the popup's
 * GameObject the message named in callbackMessage, passing this cell. A loaded picture becomes the
 * avatar texture.
 */
using UnityEngine;

public class FacebookRequestCell : MonoBehaviour {
    public FacebookRequestsPopup facebookRequestsPopup;
    public FacebookAppRequest appRequest;

    public string callbackMessage;

    public UITexture avatarTexture;
    public UILabel titleLabel;
    public UILabel messageLabel;
    public GameObject buttonObject;
    public UILabel buttonLabel;

    private void OnButtonClick(GameObject button) {
        facebookRequestsPopup.gameObject.SendMessage(callbackMessage, this);
    }
    
    public void LoadedPicture(Texture2D picture)
    {
        avatarTexture.mainTexture = picture;
    }
    
    void OnDestroy()
    {
		// Removes LoadedPicture from the sender's callbacks, so a late picture is not applied to a
		// destroyed cell.
		appRequest.From.RemoveCallback( LoadedPicture );
    }
}
