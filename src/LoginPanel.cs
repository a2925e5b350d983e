/*
 * Drives a login panel using the FB SDK. The component stays disabled until FB.Init completes, and
 * time is paused while the SDK hides the game. After login it requests the profile with friends
 * and a 128-pixel picture, filling the name label and player texture from the replies.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoginPanel : MonoBehaviour
{
	public GameObject panelObject;
	
	public UITexture playerTexture;

	public UILabel playerLabel;

	/// <summary>
	/// Static, so the parsed friends list and profile are shared by every instance.
	/// </summary>
	private static List<object> friends = null;
	
	static Dictionary<string, string> profile = null;
	
	void Start()
	{
		this.enabled = false;
		FB.Init(SetInit, OnHideUnity);
	}
	
	public void TogglePanel()
	{
		NGUITools.SetActive(this.panelObject, !NGUITools.GetActive(this.panelObject));
	}

	private void SetInit()
	{
		this.enabled = true;
	}
	
	private void OnHideUnity(bool isGameShown)
	{
		if (!isGameShown)
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1;
		}
	}
	
	private void Login()
	{
		FB.Login("email,publish_actions", LoginCallback);
	}
	
	private void LoginCallback(FBResult result)
	{
		if (Debug.isDebugBuild)
			Debug.Log("call login: " + FB.UserId);
		if (Debug.isDebugBuild)
			Debug.Log("login result: " + (result.Error ?? "ok"));
		
		// Both requests go out whatever the login result was; each callback checks its own error.
		FB.API("/me?fields=id,first_name,friends.limit(100).fields(first_name,id)", Facebook.HttpMethod.GET, APICallback);
		FB.API("/me/picture?width=128&height=128", Facebook.HttpMethod.GET, MyPictureCallback);
	}
	
	private void APICallback(FBResult result)
	{
		if (result.Error != null)
		{
			Debug.LogError(result.Error);
			return;
		}
		
		// Profile and friends are parsed from the same response text.
		profile = Util.DeserializeJSONProfile(result.Text);
		friends = Util.DeserializeJSONFriends(result.Text);
		
		this.playerLabel.text = profile["first_name"];
	}
	
	private void MyPictureCallback(FBResult result)
	{
		if (result.Error != null)
		{
			Debug.LogError(result.Error);
			return;
		}
		
		playerTexture.mainTexture = result.Texture;
	}
}
