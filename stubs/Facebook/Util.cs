// Stand-in for the helper of the Facebook SDK's sample (Util), part of the plain stand-in for the
// Facebook SDK, a sign-in service: reads the profile and the friends out of the answer to
// "me?fields=id,first_name,friends...".
using System.Collections.Generic;

public static class Util
{
	/// <summary>The answer's text fields (id, first_name, ...) by name.</summary>
	public static Dictionary<string, string> DeserializeJSONProfile(string response)
	{
		Dictionary<string, string> profile = new Dictionary<string, string>();
		Dictionary<string, object> answer = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		if (answer != null)
		{
			foreach (KeyValuePair<string, object> field in answer)
			{
				if (field.Value is string)
				{
					profile[field.Key] = (string)field.Value;
				}
			}
		}
		return profile;
	}

	/// <summary>The friends (each a Dictionary&lt;string,object&gt;) of the answer's "friends.data".</summary>
	public static List<object> DeserializeJSONFriends(string response)
	{
		Dictionary<string, object> answer = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		object friends;
		if (answer != null && answer.TryGetValue("friends", out friends) && friends is Dictionary<string, object>)
		{
			object data;
			if (((Dictionary<string, object>)friends).TryGetValue("data", out data) && data is List<object>)
			{
				return (List<object>)data;
			}
		}
		return new List<object>();
	}
}
