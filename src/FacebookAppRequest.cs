/*
 * Wraps one app-request entry from a Graph API response, reading its fields from the wrapped
 * FacebookResponse on each access.
 */
using System;

public class FacebookAppRequest
{
    private FacebookResponse mResponse;
    private DateTime mCreatedTime = DateTime.MinValue;
    private FacebookUser mFrom;
    private FacebookUser mTo;

    public FacebookAppRequest(FacebookResponse response)
    {
        mResponse = response;
    }

    public string Id
    {
        get { return mResponse["id"].Value; }
    }

    public string Data
    {
        get { return mResponse["data"].Value; }
    }

    public string Message
    {
        get { return mResponse["message"].Value; }
    }

    public DateTime CreatedTime
    {
        get
        {
            // DateTime.MinValue marks a value not parsed yet; a failed TryParse leaves MinValue,
            // so parsing is tried again on the next access.
            if (mCreatedTime == DateTime.MinValue)
            {
                DateTime.TryParse(mResponse["created_time"].Value, out mCreatedTime);
            }
            return mCreatedTime;
        }
    }

    public FacebookUser From
    {
        get
        {
            // The sender and recipient are wrapped once, on first access, and cached.
            if (mFrom == null)
            {
                mFrom = new FacebookUser(mResponse["from"]);
            }
            return mFrom;
        }
    }

    public FacebookUser To
    {
        get
        {
            if (mTo == null)
            {
                mTo = new FacebookUser(mResponse["to"]);
            }
            return mTo;
        }
    }
}
