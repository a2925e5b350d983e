/*
 * Holds one Facebook user's Graph data and loads the user's 64x64 picture and full details on
 * demand. Callbacks stay registered until RemoveCallback, and every successful load calls each
 * registered callback. A cached result is also handed to a newly added callback at once.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook;

public class FacebookUser
{
    public delegate void PictureLoadedDelegate(Texture2D picture);
    public delegate void DetailsLoadedDelegate(FacebookUser user);

    private FacebookResponse mResponse;
    private Texture2D mPicture;
    private List<PictureLoadedDelegate> mPictureCallbackList = new List<PictureLoadedDelegate>();
    private bool mDetailed;
    private List<DetailsLoadedDelegate> mDetailsCallbackList = new List<DetailsLoadedDelegate>();

    public FacebookUser(FacebookResponse response)
    {
        mResponse = response;
    }

    public string Id
    {
        get { return mResponse["id"].Value; }
    }

    public string Name
    {
        get { return mResponse["name"].Value; }
    }

    public string FirstName
    {
        get { return mResponse["first_name"].Value; }
    }

    /// <summary>
    /// The request is always sent, even when a picture is cached, so a new caller can be called
    /// twice: once with the cached texture and again with the fresh one.
    /// </summary>
    public void LoadPicture(PictureLoadedDelegate callback)
    {
        if (callback != null)
        {
            mPictureCallbackList.Add(callback);
            if (mPicture != null) callback(mPicture);
        }
        FB.API(Id + "/picture?width=64&height=64", HttpMethod.GET, result =>
        {
            if (string.IsNullOrEmpty(result.Error) && result.Texture != null)
            {
                // The previous texture is destroyed before it is replaced, so callers must not
                // keep using a picture they were given earlier.
                if (mPicture != null) Object.Destroy(mPicture);
                mPicture = result.Texture;
                // A copy is walked, so a callback may remove itself or load again.
                foreach (PictureLoadedDelegate current in mPictureCallbackList.ToArray())
                {
                    current(mPicture);
                }
            }
        });
    }

    public void LoadDetails(DetailsLoadedDelegate callback)
    {
        if (callback != null)
        {
            mDetailsCallbackList.Add(callback);
            if (mDetailed) callback(this);
        }
        FB.API(Id, HttpMethod.GET, result =>
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                // Replaces the whole wrapped response, so from then on Id, Name and FirstName are
                // read from the full record.
                mResponse = FacebookResponse.Deserialize(result.Text);
                mDetailed = true;
                foreach (DetailsLoadedDelegate current in mDetailsCallbackList.ToArray())
                {
                    current(this);
                }
            }
        });
    }

    public void RemoveCallback(PictureLoadedDelegate callback)
    {
        if (callback != null) mPictureCallbackList.Remove(callback);
    }

    public void RemoveCallback(DetailsLoadedDelegate callback)
    {
       if (callback != null) mDetailsCallbackList.Remove(callback);
    }
}
