/*
 * Wraps MiniJSON output so that a reply can be walked with chained indexers. Each node holds a
 * dictionary, a list or a single scalar value. A missing key or index yields an empty scalar node,
 * and the value getters of an empty node return defaults, so a chain never hits a null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;

public class WebServiceResponse
{
    private enum Type { Dictionary, List, Object }
    private Type mType;

    private Dictionary<string, object> mDict;
    private List<object> mList;
    private object mObj;

    /// <summary>
    /// A null value becomes an empty scalar; only the exact Dictionary&lt;string, object&gt; and
    /// List&lt;object&gt; types become containers.
    /// </summary>
    private WebServiceResponse(object obj)
    {
        if(obj == null)
        {
            mType = Type.Object;
        }
        else if(obj.GetType() == typeof(Dictionary<string, object>))
        {
            mDict = obj as Dictionary<string, object>;
            mType = Type.Dictionary;
        }
        else if(obj.GetType() == typeof(List<object>))
        {
            mList = obj as List<object>;
            mType = Type.List;
        }
        else
        {
            mObj = obj;
            mType = Type.Object;
        }
    }

    /// <summary>
    /// Returns null unless the top-level JSON value is an object.
    /// </summary>
    public static WebServiceResponse Deserialize(string json)
    {
        Dictionary<string, object> dictionary = Json.Deserialize(json) as Dictionary<string, object>;
        if(dictionary == null) return null;

        return new WebServiceResponse(dictionary);
    }


    /// <summary>
    /// Never returns null: a missing key, a list key that is not a number or is out of range, or a
    /// scalar node all give an empty node, so r["a"]["b"][0] is always a node.
    /// </summary>
    public WebServiceResponse this[string key]
    {
        get
        {
            if(mType == Type.Dictionary)
            {
                if (mDict.ContainsKey(key))
                    return new WebServiceResponse(mDict[key]);
            }
            else if(mType == Type.List)
            {
                int index;
                // On a list, the key text is parsed as an index, so "2" reads element 2.
                if(int.TryParse(key, out index))
                {
                    if(index >= 0 && index < mList.Count)
                        return new WebServiceResponse(mList[index]);
                }
            }

            return new WebServiceResponse(null);
        }
    }

    public WebServiceResponse this[int index]
    {
        get
        {
            if(mType == Type.List)
            {
                if (index >= 0 && index < mList.Count)
                    return new WebServiceResponse(mList[index]);
            }
            else if(mType == Type.Dictionary)
            {
                // On a dictionary, the number is looked up as its text, so [3] reads the key "3".
                if(mDict.ContainsKey(index.ToString()))
                    return new WebServiceResponse(mDict[index.ToString()]);
            }

            return new WebServiceResponse(null);
        }
    }

    public string StringValue
    {
        get
        {
            // Convert.ToString turns an empty node into "" rather than null; container nodes give
            // null.
            if (mType == Type.Object) return Convert.ToString(mObj);
            return null;
        }
    }

    public int IntValue
    {
        get
        {
            // Convert accepts numbers and numeric strings, and an empty node gives 0.
            if (mType == Type.Object) return Convert.ToInt32(mObj);
            return 0;
        }
    }

    public float FloatValue
    {
        get
        {
            if (mType == Type.Object) return Convert.ToSingle(mObj);
            return 0.0f;
        }
    }

    public bool BoolValue
    {
        get
        {
            if (mType == Type.Object) return Convert.ToBoolean(mObj);
            return false;
        }
    }

    public int Count
    {
        get
        {
            if (mType == Type.Dictionary)
                return mDict.Count;
            else if (mType == Type.List)
                return mList.Count;
            else
                return (mObj != null) ? 1 : 0;
        }
    }

    /// <summary>
    /// Lets foreach walk a node: dictionary values come without their keys, and a scalar yields
    /// nothing.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
        if (mType == Type.Dictionary)
        {
            foreach(object value in mDict.Values)
            {
                yield return new WebServiceResponse(value);
            }
        }
        else if (mType == Type.List)
        {
            foreach(object value in mList)
            {
                yield return new WebServiceResponse(value);
            }
        }
    }
}
