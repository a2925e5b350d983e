/*
 * Wraps the tree that MiniJSON builds from a Graph API reply so callers can walk it with string
 * and int indexers. Each node is a dictionary, a list or a leaf value, and indexing wraps the
 * child in a new FacebookResponse of the matching kind. Indexing a node of the wrong kind returns
 * null, and Value yields text only for string leaves. The paging properties turn absolute paging
 * links into relative queries for the next call.
 */
using System.Collections.Generic;
using Facebook.MiniJSON;

public class FacebookResponse
{
    enum Type
    {
        Dictionary,
        List,
        Object
    }

    /// <summary>
    /// Decides which of the three fields below is in use; the other two stay null.
    /// </summary>
    Type mType;

    // This class serves as a wrapper for the dictionary returned
    // by deserializing a facebook response.

    Dictionary<string, object> mDict;
    List<object> mList;
    object mObj;

    private FacebookResponse(Dictionary<string, object> dict)
    {
        mDict = dict;
        mType = Type.Dictionary;
    }

    private FacebookResponse(List<object> list)
    {
        mList = list;
        mType = Type.List;
    }

    private FacebookResponse(object obj)
    {
        mObj = obj;
        mType = Type.Object;
    }

    public static FacebookResponse Deserialize(string json)
    {
        // A reply whose top level is not a JSON object becomes a Dictionary node with a null
        // dictionary.
        Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;
        return new FacebookResponse(dict);
    }

    public FacebookResponse this [string key]
    {
        get
        {
            if (mType == Type.Dictionary)
            {
                // The key must exist and its value must not be null, since both the lookup and the
                // GetType call below depend on them.
                object value = mDict[key];

                // Exact type checks match what MiniJSON builds for objects and arrays; numbers and
                // booleans fall through to a leaf.
                if (value.GetType() == typeof(Dictionary<string, object>))
                {
                    return new FacebookResponse(value as Dictionary<string, object>);
                }
                if (value.GetType() == typeof(List<object>))
                {
                    return new FacebookResponse(value as List<object>);
                }
                return new FacebookResponse(value);
            }
            return null;
        }
    }

    public FacebookResponse this [int index]
    {
        get
        {
            if (mType == Type.List)
            {
                object value = mList[index];

                if (value.GetType() == typeof(Dictionary<string, object>))
                {
                    return new FacebookResponse(value as Dictionary<string, object>);
                }
                if (value.GetType() == typeof(List<object>))
                {
                    return new FacebookResponse(value as List<object>);
                }
                return new FacebookResponse(value);
            }
            return null;
        }
    }

    public string Value
    {
        get
        {
            if (mType == Type.Object)
            {
                // Non-string leaves such as numbers or booleans give null here.
                return mObj as string;
            }
            return null;
        }
    }

    public int Count
    {
        get
        {
            if (mType == Type.Dictionary) return mDict.Count;
            if (mType == Type.List) return mList.Count;
            // A leaf counts as one item and a null leaf as none.
            return (mObj != null) ? 1 : 0;
        }
    }

    public string QueryForPreviousPage
    {
        get
        {
            if (mType == Type.Dictionary && mDict.ContainsKey("paging"))
            {
                Dictionary<string, object> pagingKeys = mDict["paging"] as Dictionary<string, object>;
                if (pagingKeys != null && pagingKeys.ContainsKey("previous"))
                {
                    string returnString = pagingKeys["previous"] as string;
                    return returnString.Remove(0, "https://graph.facebook.com/".Length);  // remove graph api prefix
                }
            }
            return null;
        }
    }

    public string QueryForNextPage
    {
        get
        {
            if (mType == Type.Dictionary && mDict.ContainsKey("paging"))
            {
                Dictionary<string, object> pagingKeys = mDict["paging"] as Dictionary<string, object>;
                if (pagingKeys != null && pagingKeys.ContainsKey("next"))
                {
                    string returnString = pagingKeys["next"] as string;
                    return returnString.Remove(0, "https://graph.facebook.com/".Length);  // remove graph api prefix
                }
            }
            return null;
        }
    }
}
