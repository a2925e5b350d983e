/*
 * Sends form-encoded POST requests to a game server and passes the parsed JSON replies to the
 * callers' callbacks. SendRequest builds the URL from the debug or production base, the game
 * version, the service and the method. It registers the callback in callbackList and starts
 * ProcessRequest, which polls once per frame against a 20-second budget. TriggerCallback delivers
 * a reply only while its callback is still registered, which is how CancelRequest suppresses a
 * pending reply.
 */
using System;
using UnityEngine;
using Ionic.Zlib;
using System.Collections;
using System.Security.Cryptography;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Random = UnityEngine.Random;

public class WebServiceManager : SingletonMonoBehaviour<WebServiceManager>
{
    private const string DEV_BASE_URL = "http://dk.dev.game-server.example/";
    private const string PROD_BASE_URL = "https://dragonkingdoms.game-server.example/";

    private const float TIMEOUT_SECONDS = 20.0f;

    private const string CLIENT_KEY = "YOUR_CLIENT_KEY";
    public string ClientKey { get { return CLIENT_KEY; } }

    public const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// The request keeps running; only the delivery of its reply is dropped.
    /// </summary>
    public void CancelRequest(RequestCallbackDelegate callback)
    {
        callbackList.Remove(callback);
    }

    private BetterList<RequestCallbackDelegate> callbackList = new BetterList<RequestCallbackDelegate>();

    /// <summary>
    /// Initialization override
    /// </summary>
    protected override void Init() {}

    public delegate void RequestCallbackDelegate(bool success, WebServiceResponse data);

    public void SendRequest(string service, string method, RequestData data, RequestCallbackDelegate callback)
    {
        try
        {
            // The URL is the base, then GameInfo.Version, service and method, separated by
            // slashes.
            string url = (Debug.isDebugBuild ? DEV_BASE_URL : PROD_BASE_URL) + GameInfo.Version + "/" + service + "/" + method;

            if (callback != null) callbackList.Add(callback);

            HTTP.Request request = new HTTP.Request("POST", url);
            request.headers.Add("Content-Type", "application/x-www-form-urlencoded");

            // The body is the RequestData's Text, sent under the form-encoded content type set
            // above.
            string text = data.Text;
            if(Debug.isDebugBuild) Debug.Log(url);

            request.Text = text;

            request.Send();
            StartCoroutine(ProcessRequest(request, callback));
        }
        catch (Exception ex)
        {
            // Errors here are logged in debug builds only; no failure is reported to the callback
            // from this method.
            if(Debug.isDebugBuild) Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Waits for the request against a 20-second budget counted in frame time, then reports one
    /// outcome through TriggerCallback.
    /// </summary>
    private IEnumerator ProcessRequest(HTTP.Request request, RequestCallbackDelegate callback)
    {
        float timeout = TIMEOUT_SECONDS;

        while(!request.isDone)
        {
            if(timeout < 0f) break;

            yield return new WaitForEndOfFrame();
            // Time.deltaTime follows the game's time scale, so scaled time changes how long the
            // wait really lasts.
            timeout -= Time.deltaTime;
        }

        if(timeout < 0f)
        {
            if(Debug.isDebugBuild) Debug.Log("Request timed out.");
            TriggerCallback(callback, false, null);
        }
        else if(request.exception != null)
        {
            if(Debug.isDebugBuild) Debug.LogException(request.exception);
            TriggerCallback(callback, false, null);
        }
        else if(request.response.status != 200)
        {
            if(Debug.isDebugBuild) Debug.Log("Request error: (" + request.response.status + ") " + request.response.Text);
            TriggerCallback(callback, false, null);
        }
        else
        {
            string responseText = request.response.Text;
            if(Debug.isDebugBuild) Debug.Log("Request success: " + responseText);
            
            WebServiceResponse response = WebServiceResponse.Deserialize(responseText);
            // Success also requires the body to parse as a JSON object; otherwise the callback
            // gets false with a null response.
            TriggerCallback(callback, response != null, response);
        }
    }

    private void TriggerCallback(RequestCallbackDelegate callback, bool success, WebServiceResponse response)
    {
        // The callback is removed before it is called, so it fires once per registration and never
        // after CancelRequest.
        if(callback != null && callbackList.Contains(callback))
        {
            callbackList.Remove(callback);
            callback(success, response);
        }
    }

    #region Public Interface

    /// <summary>
    /// Check whether a valid network connection exists or not
    /// Just a small utility
    /// </summary>
    public bool HasValidNetworkConnection(bool showError=true)
    {
        // Only NotReachable counts as having no connection; the popup is skipped when showError is
        // false.
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
        	if(showError) GenericPopup.ShowMessage("Network Error", "No Internet Connection detected.");
            return false;
        }
        return true;
    }
    #endregion
}
