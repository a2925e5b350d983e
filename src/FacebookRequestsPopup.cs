/*
 * Shows a popup that lists the player's pending Facebook app requests as cells, each with one
 * action button, and handles those buttons. ShowConditionally opens it only when a tracked request
 * is newer than the newest time stored in PlayerPrefs. Show loads the popup and rebuilds the list.
 * Each cell keeps its request and a callback message name that matches AcceptGift, SendGift or
 * SendGate. Each of these handlers deletes the request through FacebookManager and, only when the
 * delete succeeds, hides that cell's button and either grants a life or sends the friend a reply
 * request.
 */
using UnityEngine;

public class FacebookRequestsPopup : SingletonPopup<FacebookRequestsPopup> {
	/// <summary>
	/// Request kinds are told apart only by the request's Data string. These values are matched
	/// when listing requests and are also sent as the Data of replies.
	/// </summary>
	public const string APPREQUEST_RECEIVED_LIFE = "RECEIVED_LIFE";
	public const string APPREQUEST_REQUESTING_LIFE = "REQUESTING_LIFE";
	public const string APPREQUEST_RECEIVED_GATE = "RECEIVED_GATE";
	public const string APPREQUEST_REQUESTING_GATE = "REQUESTING_GATE";
	/// <summary>
	/// PlayerPrefs key for the creation time of the newest request already announced, saved as
	/// DateTime.ToString text.
	/// </summary>
	private const string LATEST_REQUEST_KEY = "Facebook_Latest_Request";
	
	public UILabel titleLabel;
	public UIGrid listGrid;
	
	public UIDraggablePanel listDraggablePanel;
	public GameObject listCellPrefab;
	
	/// <summary>
	/// Shows nothing unless there is a newer request. Because HasNewRequests stores the time it
	/// finds, calling this again returns without showing until an even newer request arrives.
	/// </summary>
	public static void ShowConditionally() {
		if (FacebookRequestsPopup.HasNewRequests()) {
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Facebook Requests Popup - Displayed Automatically");
			FacebookRequestsPopup.Show();
		}
	}
	
	public static void Show() {
		var instance = SingletonPopup<FacebookRequestsPopup>.Display("UI/FacebookRequestsPopup", false);
		
		instance.FillRequestList();
	}
	
	/// <summary>
	/// Returns true only when a life or gate request is newer than the stored time, and saves that
	/// newer time so the same request is not announced twice. RECEIVED_GATE requests are not
	/// counted. With no matching requests, maxTime stays MinValue, which is never greater than the
	/// stored time. Example: requests at 10:00 and 10:05 with 10:00 stored give true and store
	/// 10:05.
	/// </summary>
	private static bool HasNewRequests() {
		var maxTime = System.DateTime.MinValue;
		
		foreach (var appRequest in SingletonMonoBehaviour<FacebookManager>.Instance.AppRequests) {
			if (appRequest.Data == APPREQUEST_RECEIVED_LIFE || appRequest.Data == APPREQUEST_REQUESTING_LIFE || appRequest.Data == APPREQUEST_REQUESTING_GATE) {
				maxTime = appRequest.CreatedTime > maxTime ? appRequest.CreatedTime : maxTime;
			}
		}
		
		var latestSeenTime = System.DateTime.MinValue;
		
		if (PlayerPrefs.HasKey(LATEST_REQUEST_KEY)) {
			// The stored text is read back with DateTime.Parse, the inverse of the ToString write
			// below.
			latestSeenTime = System.DateTime.Parse(PlayerPrefs.GetString(LATEST_REQUEST_KEY));
		}
		
		if (maxTime > latestSeenTime) {
			PlayerPrefs.SetString(LATEST_REQUEST_KEY, maxTime.ToString());
			PlayerPrefs.Save();
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Rebuilds the list from scratch. Old cells are removed, then one cell is made for each
	/// received-life, requesting-life or requesting-gate request, and every other kind gets no
	/// cell. The three branches differ only in the callback name, the title and the button text.
	/// </summary>
	private void FillRequestList() {
		this.listDraggablePanel.ResetPosition();
		this.ClearGrid();
		
		foreach (var appRequest in SingletonMonoBehaviour<FacebookManager>.Instance.AppRequests) {
			if (appRequest.Data == APPREQUEST_RECEIVED_LIFE) {
				// AddChild places a new instance of the cell prefab under the grid, and the cell
				// component is taken from that instance.
				FacebookRequestCell requestCell = NGUITools.AddChild(this.listGrid.gameObject, this.listCellPrefab, false, false).GetComponent<FacebookRequestCell>();
				requestCell.facebookRequestsPopup = this;
				requestCell.appRequest = appRequest;
				requestCell.callbackMessage = "AcceptGift";
				requestCell.titleLabel.text = "You got a gift!";
				requestCell.messageLabel.text = appRequest.Message;
				
				NGUITools.SetActive(requestCell.buttonObject, true);
				requestCell.buttonLabel.text = "Accept";
				
				// The sender's picture reaches the cell later, through its LoadedPicture callback.
				appRequest.From.LoadPicture(new FacebookUser.PictureLoadedDelegate(requestCell.LoadedPicture));
			} else if (appRequest.Data == APPREQUEST_REQUESTING_LIFE) {
				FacebookRequestCell requestCell = NGUITools.AddChild(this.listGrid.gameObject, this.listCellPrefab, false, false).GetComponent<FacebookRequestCell>();
				requestCell.facebookRequestsPopup = this;
				requestCell.appRequest = appRequest;
				requestCell.callbackMessage = "SendGift";
				requestCell.titleLabel.text = "Your friend needs help!";
				requestCell.messageLabel.text = appRequest.Message;
				
				NGUITools.SetActive(requestCell.buttonObject, true);
				requestCell.buttonLabel.text = "Send";
				
				appRequest.From.LoadPicture(new FacebookUser.PictureLoadedDelegate(requestCell.LoadedPicture));
			} else if (appRequest.Data == APPREQUEST_REQUESTING_GATE) {
				FacebookRequestCell requestCell = NGUITools.AddChild(this.listGrid.gameObject, this.listCellPrefab, false, false).GetComponent<FacebookRequestCell>();
				requestCell.facebookRequestsPopup = this;
				requestCell.appRequest = appRequest;
				requestCell.callbackMessage = "SendGate";
				requestCell.titleLabel.text = "Your friend needs help!";
				requestCell.messageLabel.text = appRequest.Message;
				
				NGUITools.SetActive(requestCell.buttonObject, true);
				requestCell.buttonLabel.text = "Send";
				
				appRequest.From.LoadPicture(new FacebookUser.PictureLoadedDelegate(requestCell.LoadedPicture));
			}
		}
		
		// Reposition lays out the new cells. After that the panel is reset again and the clip
		// range's x offset is forced to 0.
		this.listGrid.Reposition();
		this.listDraggablePanel.ResetPosition();
		var clipRange = this.listDraggablePanel.panel.clipRange;
		clipRange.x = 0;
		this.listDraggablePanel.panel.clipRange = clipRange;
	}
	
	/// <summary>
	/// Deletes the gift request first. The life is added and the button hidden only inside the
	/// success callback, so a failed delete leaves the request and the button unchanged.
	/// </summary>
	private void AcceptGift(FacebookRequestCell cell) {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Facebook Requests Popup - Accept Gift Clicked", new string[] { "Facebook ID = " + cell.appRequest.From.Id });
		
		SingletonMonoBehaviour<FacebookManager>.Instance.DeleteAppRequest(cell.appRequest, delegate(bool success) {
			if (success) {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Facebook Requests Popup - Received Life");
				
				SaveData.Lives++;
				NGUITools.SetActive(cell.buttonObject, false);
			}
		});
	}
	
	/// <summary>
	/// After the friend's request is deleted, sends that friend a RECEIVED_LIFE request, which
	/// their own popup lists as an Accept gift cell.
	/// </summary>
	private void SendGift(FacebookRequestCell cell) {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Facebook Requests Popup - Send Gift Clicked", new string[] { "Facebook ID = " + cell.appRequest.From.Id });
		
		SingletonMonoBehaviour<FacebookManager>.Instance.DeleteAppRequest(cell.appRequest, delegate(bool success) {
			if (success) {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Facebook Requests Popup - Sent Life");
				
				NGUITools.SetActive(cell.buttonObject, false);
				
				SingletonMonoBehaviour<FacebookManager>.Instance.SendAppRequest(SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser.Name + " sent you a life!", new FacebookUser[] { cell.appRequest.From }, FacebookRequestsPopup.APPREQUEST_RECEIVED_LIFE, "Your friend helped you!");
			}
		});
	}
	
	/// <summary>
	/// Follows the same flow as SendGift but replies with RECEIVED_GATE, a kind this popup neither
	/// lists nor counts as new.
	/// </summary>
	private void SendGate(FacebookRequestCell cell) {
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Facebook Requests Popup - Send Gate Clicked", new string[] { "Facebook ID = " + cell.appRequest.From.Id });
		
		SingletonMonoBehaviour<FacebookManager>.Instance.DeleteAppRequest(cell.appRequest, delegate(bool success) {
			if (success) {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Facebook Requests Popup - Sent Gate");
				
				NGUITools.SetActive(cell.buttonObject, false);
				
				SingletonMonoBehaviour<FacebookManager>.Instance.SendAppRequest(SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser.Name + " helped you!", new FacebookUser[] { cell.appRequest.From }, FacebookRequestsPopup.APPREQUEST_RECEIVED_GATE, "Your friend helped you!");
			}
		});
	}
	
	/// <summary>
	/// Destroy removes objects only at the end of the frame, so each old cell is deactivated first.
	/// This takes it out of the list at once, while new cells are added in the same call.
	/// </summary>
	private void ClearGrid() {
		foreach (Transform child in this.listGrid.transform) {
			NGUITools.SetActive(child.gameObject, false);
			Destroy(child.gameObject);
		}
	}
	
	private void CloseClicked() {
		SingletonPopup<FacebookRequestsPopup>.Dismiss();
	}
}
