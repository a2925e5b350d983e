// Stand-in for the Facebook SDK (pre-7 API: FB, FBResult, Facebook.HttpMethod and the delegates):
// a plain stand-in for the Facebook SDK, a sign-in service, that lets the game's code run
// headless. Init and Login succeed at once as the local player, the "me" of a small graph
// (FacebookGraph.cs); API answers its graph paths on the next frame, as an answer from the network
// would come; AppRequest and Feed record what is sent and answer at once.
using System;
using System.Collections.Generic;
using Facebook;
using UnityEngine;

public static class FB
{
	static bool initialized;
	static bool loggedIn;

	public static bool IsLoggedIn
	{
		get { return loggedIn; }
	}

	/// <summary>The local player's id once logged in, else empty.</summary>
	public static string UserId
	{
		get { return loggedIn ? FacebookGraph.MeId : ""; }
	}

	/// <summary>"local-" followed by the user id once logged in, else empty.</summary>
	public static string AccessToken
	{
		get { return loggedIn ? "local-" + FacebookGraph.MeId : ""; }
	}

	public static string AppId
	{
		get { return FacebookGraph.AppId; }
	}

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		initialized = true;
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	public static void Login(string scope, FacebookDelegate callback)
	{
		FBResult result;
		if (!initialized)
		{
			result = new FBResult(null, "FB.Init must be called before FB.Login");
		}
		else
		{
			loggedIn = true;
			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["is_logged_in"] = true;
			answer["user_id"] = UserId;
			answer["access_token"] = AccessToken;
			result = new FBResult(MiniJSON.Json.Serialize(answer));
		}
		if (callback != null)
		{
			callback(result);
		}
	}

	public static void Logout()
	{
		loggedIn = false;
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
	{
		FBResult result = loggedIn ? FacebookGraph.Answer(query, method) : new FBResult(null, "An active access token must be used to query information about the current user.");
		FacebookCallbackRunner.Later(callback, result);
	}

	/// <summary>
	/// Sends the request to the users in 'to'; with no 'to' (where the SDK would let the player pick
	/// friends) it goes to every friend.
	/// </summary>
	public static void AppRequest(string message, string[] to, string filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
	{
		FBResult result = loggedIn ? new FBResult(FacebookGraph.SendRequest(message, to, data, title)) : new FBResult(null, "Not logged in");
		if (callback != null)
		{
			callback(result);
		}
	}

	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "", FacebookDelegate callback = null)
	{
		FBResult result = loggedIn ? new FBResult(FacebookGraph.Post(toId, link, linkName, linkCaption, linkDescription, picture)) : new FBResult(null, "Not logged in");
		if (callback != null)
		{
			callback(result);
		}
	}
}

public class FBResult : IDisposable
{
	readonly string text;
	readonly string error;
	readonly Texture2D texture;

	public FBResult(string text, string error = null, Texture2D texture = null)
	{
		this.text = text;
		this.error = error;
		this.texture = texture;
	}

	/// <summary>Null when the call succeeded.</summary>
	public string Error
	{
		get { return error; }
	}

	public string Text
	{
		get { return text; }
	}

	public Texture2D Texture
	{
		get { return texture; }
	}

	public void Dispose()
	{
	}
}

namespace Facebook
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate(FBResult result);

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}
}
