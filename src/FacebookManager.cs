/*
 * Owns the Facebook session for the game and tracks it with a FacebookState machine. Init moves
 * from NotInitialized to NotAuthorized and logs in automatically if an earlier login was saved in
 * PlayerPrefs. Login moves through Authorizing to ReadyAndIdle, and Sync moves to Syncing while
 * three coroutines refresh the current user, friends and app requests. Every Graph query goes
 * through PerformPaginatedQuery, which follows paging links to the last page. The Friends and
 * AppRequests lists are shared with callers and are cleared and refilled in place during a sync,
 * and resuming the app triggers a sync and may show the requests popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook;

public class FacebookManager : SingletonMonoBehaviour<FacebookManager>
{
    /// <summary>
    /// Connected means ReadyAndIdle or Syncing; Sync may only start from ReadyAndIdle.
    /// </summary>
    public enum FacebookState
    {
        NotInitialized,
        NotAuthorized,
        Authorizing,
        Syncing,
        ReadyAndIdle
    }

    public delegate void LoginDelegate();
    public delegate void LikeStateDelegate(bool liked);
    public delegate void DeletedAppRequestDelegate(bool success);

    private const string SHARE_LINK = "http://play.google.com/store/apps/details?id=com.renvilia.DragonKingdoms";
    private const string SHARE_SUBTITLE = "An addictive match-3 puzzle set in the fantastical lands of Dragon Kingdoms!";

    private FacebookState mState;
    private string mAuthToken;
    private FacebookUser mCurrentUser;
    /// <summary>
    /// Each flag is false only while its sync coroutine runs; all three must be true for Syncing to
    /// end.
    /// </summary>
    private bool mCurrentUserSyncComplete = true;
    private List<FacebookUser> mFriends = new List<FacebookUser>();
    private bool mFriendsSyncComplete = true;
    private List<FacebookAppRequest> mAppRequests = new List<FacebookAppRequest>();
    private bool mAppRequestsSyncComplete = true;

    public FacebookState State
    {
        get { return mState; }
    }

    public string AuthToken
    {
        get { return mAuthToken; }
    }

    /// <summary>
    /// Returns null unless connected, even if an earlier session left a user cached.
    /// </summary>
    public FacebookUser CurrentUser
    {
        get
        {
            if (mState == FacebookState.ReadyAndIdle || mState == FacebookState.Syncing)
            {
                return mCurrentUser;
            }
            return null;
        }
    }

    public bool Connected
    {
        get { return mState == FacebookState.ReadyAndIdle || mState == FacebookState.Syncing; }
    }

    /// <summary>
    /// The same list instance is kept for the whole session; a sync clears it first, so it may be
    /// empty or partial until State is back to ReadyAndIdle.
    /// </summary>
    public List<FacebookUser> Friends
    {
        get { return mFriends; }
    }

    public List<FacebookAppRequest> AppRequests
    {
        get { return mAppRequests; }
    }

    protected override void Init()
    {
        SetState(FacebookState.NotInitialized);
        // The first callback runs once the SDK is ready; the second pauses game time while the
        // SDK's own UI covers Unity and resumes it when Unity is shown again.
        FB.Init(() =>
        {
            if (mState == FacebookState.NotInitialized)
            {
                SetState(FacebookState.NotAuthorized);

                // Check PlayerPrefs to see if we should auto login.
                bool autoLogin = PlayerPrefs.GetInt("FacebookAuthorized", 0) > 0;
                if (autoLogin)
                {
                    Login(() =>
                    {
                        SaveData.GetProgress();
                    });
                }
            }
        }, (isUnityShown) =>
        {
            if (isUnityShown)
            {
                Time.timeScale = 1;
            }
            else
            {
                Time.timeScale = 0;
            }
        });
    }

    private void OnApplicationPause(bool paused)
    {
        // Come back from pause, update our view
        if (!paused) StartCoroutine(CheckRequests());
    }

    /// <summary>
    /// Skips when not ReadyAndIdle, which also prevents a second check while a sync is already
    /// running.
    /// </summary>
    private IEnumerator CheckRequests()
    {
        // Can only access Facebook features when connected
        if (mState != FacebookState.ReadyAndIdle) yield break;

        Sync();
        // Polls once per frame until CheckAndSetSyncStatus leaves Syncing.
        while (mState == FacebookState.Syncing)
        {
            yield return new WaitForEndOfFrame();
        }

        // Make sure syncing finished successfully
        if (mState != FacebookState.ReadyAndIdle) yield break;

        // Check if we should show the popup after back from pause
        if (SceneManager.Instance.CurrentScene == "TitleScene" ||
            SceneManager.Instance.CurrentScene == "Overworld")
        {
            FacebookRequestsPopup.ShowConditionally();
        }
    }

    private void SetState(FacebookState state)
    {
        if (Debug.isDebugBuild) Debug.Log("FacebookManager: State = " + state.ToString());
        mState = state;
    }

    public void Login(LoginDelegate onLogin = null)
    {
        if (mState == FacebookState.NotInitialized) return;
        SetState(FacebookState.Authorizing);
        // An SDK session that is still valid skips the login dialog.
        if (FB.IsLoggedIn)
        {
            LoginSuccess(onLogin);
        }
        else
        {
            // Requests read permissions; a failed or cancelled login returns to NotAuthorized.
            FB.Login("email,user_likes,user_friends", (result) =>
            {
                if (FB.IsLoggedIn)
                {
                    LoginSuccess(onLogin);
                }
                else
                {
                    if (Debug.isDebugBuild) Debug.Log("FacebookManager: Login Error = " + result.Error);
                    SetState(FacebookState.NotAuthorized);
                }
            });
        }
    }

    /// <summary>
    /// State must be ReadyAndIdle before CheckRequests starts, because that coroutine exits at once
    /// in any other state.
    /// </summary>
    private void LoginSuccess(LoginDelegate onLogin)
    {
        if (Debug.isDebugBuild) Debug.Log("FacebookManager: Login Successful");
        mAuthToken = FB.AccessToken;
        SetState(FacebookState.ReadyAndIdle);

        // Save our authorized state in player prefs so we can auto login next time
        PlayerPrefs.SetInt("FacebookAuthorized", 1);
        PlayerPrefs.Save();

        StartCoroutine(CheckRequests());
        // Local progress for the MasterDK pack is sent right after login; onLogin runs last, after
        // the sync has started but before it finishes.
        SaveData.SendLocalProgress(PuzzlePackageManager.GetPackageByName("MasterDK"));

        if (onLogin != null)
        {
            onLogin();
        }
    }

    public void Logout()
    {
        if (mState == FacebookState.NotInitialized) return;
        FB.Logout();
        // The saved FacebookAuthorized flag stays at 1, so Init will still try an automatic login
        // on the next launch.
        SetState(FacebookState.NotAuthorized);
    }

    public void SendAppRequest(string message, FacebookUser[] users, string data, string title)
    {
        // toIDs stays null when users is null or empty, and that null is passed straight to
        // FB.AppRequest.
        string[] toIDs = null;
        if (users != null && users.Length > 0)
        {
            toIDs = new string[users.Length];
            for (int i = 0; i < users.Length; i++)
            {
                toIDs[i] = users[i].Id;
            }
        }

        FB.AppRequest(message, toIDs, string.Empty, null, null, data, title, null);
    }

    public void DeleteAppRequest(FacebookAppRequest appRequest, DeletedAppRequestDelegate callback)
    {
        FB.API(appRequest.Id, HttpMethod.DELETE, result =>
        {
            // The callback runs before the local entry is removed, so it still sees the request in
            // AppRequests; entries are matched by Id and only the first match is removed.
            if (string.IsNullOrEmpty(result.Error))
            {
                if (callback != null) callback(true);
                for (int i = 0; i < mAppRequests.Count; i++)
                {
                    if (mAppRequests[i].Id == appRequest.Id)
                    {
                        mAppRequests.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                if (Debug.isDebugBuild) Debug.Log("FacebookManager: DeleteAppRequest Error = " + result.Error);
                if (callback != null) callback(false);
            }
        });
    }

    public void Share(string message)
    {
        // Asks for publish permission on every call and posts the feed story only if that login
        // returned no error; nothing is reported back either way.
        FB.Login("publish_actions", result =>
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                FB.Feed(string.Empty, SHARE_LINK, GameInfo.AppName, SHARE_SUBTITLE, message, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
            }
        });
    }

    public void ShowLikePage()
    {
        // Opens the page whose path is the app id in an in-app web view.
        EtceteraAndroid.showWebView("http://www.facebook.com/" + FB.AppId);
    }

    public void CheckLikeState(LikeStateDelegate callback)
    {
        StartCoroutine(SyncLikeState(callback));
    }

    /// <summary>
    /// Scans every page of the user's likes for an entry whose id equals the app id. An error on a
    /// page keeps whatever was found so far, and the callback runs once, after the last page.
    /// </summary>
    private IEnumerator SyncLikeState(LikeStateDelegate callback)
    {
        bool likeState = false;
        yield return StartCoroutine(PerformPaginatedQuery("me/likes", HttpMethod.GET, result =>
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                FacebookResponse response = FacebookResponse.Deserialize(result.Text);
                FacebookResponse data = response["data"];
                for (int i = 0, max = data.Count; i < max; i++)
                {
                    if (data[i]["id"].Value == FB.AppId)
                    {
                        likeState = true;
                    }
                }
            }
            else
            {
                if (Debug.isDebugBuild) Debug.Log("FacebookManager: CheckLikeState Error = " + result.Error);
            }
        }));
        callback(likeState);
    }

    public void Sync()
    {
        // Ignored unless ReadyAndIdle, so overlapping syncs cannot start.
        if (mState != FacebookState.ReadyAndIdle) return;
        SetState(FacebookState.Syncing);
        // The three coroutines run side by side; each calls CheckAndSetSyncStatus when it
        // finishes, and whichever finishes last switches the state back.
        StartCoroutine(SyncCurrentUser());
        StartCoroutine(SyncFriends());
        StartCoroutine(SyncAppRequests());
    }

    private void CheckAndSetSyncStatus()
    {
        // Does nothing if the state moved away from Syncing in the meantime, for example after
        // Logout.
        if (mState != FacebookState.Syncing) return;
        if (mCurrentUserSyncComplete && mFriendsSyncComplete && mAppRequestsSyncComplete)
        {
            SetState(FacebookState.ReadyAndIdle);
        }
    }

    private IEnumerator SyncCurrentUser()
    {
        mCurrentUserSyncComplete = false;
        yield return StartCoroutine(PerformPaginatedQuery("me", HttpMethod.GET, result =>
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                FacebookResponse response = FacebookResponse.Deserialize(result.Text);
                // On an error the previous mCurrentUser is kept.
                mCurrentUser = new FacebookUser(response);
            }
            else
            {
                if (Debug.isDebugBuild) Debug.Log("FacebookManager: SyncCurrentUser Error = " + result.Error);
            }
        }));
        mCurrentUserSyncComplete = true;
        CheckAndSetSyncStatus();
    }

    private IEnumerator SyncFriends()
    {
        mFriendsSyncComplete = false;
        // Cleared before the query so the results of each page are appended to a fresh list.
        mFriends.Clear();
        yield return StartCoroutine(PerformPaginatedQuery("me/friends", HttpMethod.GET, result =>
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                FacebookResponse response = FacebookResponse.Deserialize(result.Text);
                FacebookResponse data = response["data"];
                for (int i = 0, max = data.Count; i < max; i++)
                {
                    FacebookUser friend = new FacebookUser(data[i]);
                    mFriends.Add(friend);
                }
            }
            else
            {
                if (Debug.isDebugBuild) Debug.Log("FacebookManager: SyncFriends Error = " + result.Error);
            }
        }));
        mFriendsSyncComplete = true;
        CheckAndSetSyncStatus();
    }

    private IEnumerator SyncAppRequests()
    {
        mAppRequestsSyncComplete = false;
        mAppRequests.Clear();
        yield return StartCoroutine(PerformPaginatedQuery("me/apprequests", HttpMethod.GET, result =>
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                FacebookResponse response = FacebookResponse.Deserialize(result.Text);
                FacebookResponse data = response["data"];
                for (int i = 0, max = data.Count; i < max; i++)
                {
                    FacebookAppRequest appRequest = new FacebookAppRequest(data[i]);
                    mAppRequests.Add(appRequest);
                }
            }
            else
            {
                if (Debug.isDebugBuild) Debug.Log("FacebookManager: SyncAppRequests Error = " + result.Error);
            }
        }));
        mAppRequestsSyncComplete = true;
        CheckAndSetSyncStatus();
    }

    private IEnumerator PerformPaginatedQuery(string query, HttpMethod method, FacebookDelegate callback)
    {
        bool isSyncComplete = false;
        while (!isSyncComplete)
        {
            bool isQueryFinished = false;
            FB.API(query, method, result =>
            {
                // The callback sees the raw result before paging is checked, so it must handle
                // errors itself.
                callback(result);
                if (string.IsNullOrEmpty(result.Error))
                {
                    FacebookResponse response = FacebookResponse.Deserialize(result.Text);
                    query = response.QueryForNextPage;
                    isSyncComplete = string.IsNullOrEmpty(query);
                }
                else
                {
                    isSyncComplete = true;
                }
                isQueryFinished = true;
            });

            // Waits one frame at a time for the asynchronous FB.API reply before the loop issues
            // the next page.
            while (!isQueryFinished)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
