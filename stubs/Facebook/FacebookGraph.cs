// Part of the plain stand-in for the Facebook SDK, a sign-in service: the small social graph that
// FB answers from. It is first read from Facebook/graph.json beside the Stubs assembly (a user may
// edit it to give the player other friends and requests); once anything changes (a request sent or
// deleted, a post) the whole graph is written to facebook-graph.json in Engine.DataPath, and that
// copy is read from then on, so a second run remembers it.
//
// graph.json: { "app_id": "...", "page_size": n (lists are paged n at a time),
//   "me": { "id", "name", "first_name", ... }, "friends": [ users like me ], "likes": [ { "id", "name" } ],
//   "apprequests": [ { "id", "from": "<friend id>", "message", "data", "created_time" } ] (received),
//   "sent": [ requests sent by AppRequest ], "feed": [ posts made by Feed ] }
using System;
using System.Collections.Generic;
using System.IO;
using Facebook;
using UnityEngine;
using UnityEngine.Hosting;
using Json = MiniJSON.Json;

static class FacebookGraph
{
	const string GRAPH_URL = "https://graph.facebook.com/";

	static Dictionary<string, object> graph;
	static string graphDataPath;

	static string LivePath
	{
		get { return Path.Combine(Engine.DataPath, "facebook-graph.json"); }
	}

	static Dictionary<string, object> Graph
	{
		get
		{
			if (graph == null || graphDataPath != Engine.DataPath)
			{
				graphDataPath = Engine.DataPath;
				string path = LivePath;
				if (!File.Exists(path))
				{
					path = Path.Combine(AppContext.BaseDirectory, "Facebook", "graph.json");
				}
				graph = Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
			}
			return graph;
		}
	}

	static Dictionary<string, object> Me
	{
		get { return (Dictionary<string, object>)Graph["me"]; }
	}

	public static string MeId
	{
		get { return (string)Me["id"]; }
	}

	public static string AppId
	{
		get { return (string)Graph["app_id"]; }
	}

	static List<object> List(string key)
	{
		object list;
		if (!Graph.TryGetValue(key, out list) || !(list is List<object>))
		{
			list = new List<object>();
			Graph[key] = list;
		}
		return (List<object>)list;
	}

	static void Save()
	{
		Directory.CreateDirectory(Engine.DataPath);
		File.WriteAllText(LivePath, Json.Serialize(Graph));
	}

	static Dictionary<string, object> FindUser(string id)
	{
		if (id == "me" || id == MeId)
		{
			return Me;
		}
		foreach (object friend in List("friends"))
		{
			Dictionary<string, object> user = (Dictionary<string, object>)friend;
			if ((string)user["id"] == id)
			{
				return user;
			}
		}
		return null;
	}

	static Dictionary<string, object> Reference(Dictionary<string, object> user)
	{
		Dictionary<string, object> r = new Dictionary<string, object>();
		r["id"] = user["id"];
		r["name"] = user["name"];
		return r;
	}

	static string Now()
	{
		return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss") + "+0000";
	}

	/// <summary>
	/// Answers a Graph API query: "me" (with "fields=...friends..." it holds the friends too), a
	/// user id, "{id}/picture?width=&height=", "me/friends", "me/apprequests", "me/likes" (paged
	/// with limit and offset), and DELETE of a received request id.
	/// </summary>
	public static FBResult Answer(string query, HttpMethod method)
	{
		string path = query.TrimStart('/');
		Dictionary<string, string> args = new Dictionary<string, string>();
		int mark = path.IndexOf('?');
		if (mark >= 0)
		{
			foreach (string pair in path.Substring(mark + 1).Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
				{
					args[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
				}
			}
			path = path.Substring(0, mark);
		}
		string[] parts = path.TrimEnd('/').Split('/');

		if (method == HttpMethod.DELETE && parts.Length == 1)
		{
			List<object> requests = List("apprequests");
			for (int i = 0; i < requests.Count; i++)
			{
				if ((string)((Dictionary<string, object>)requests[i])["id"] == parts[0])
				{
					requests.RemoveAt(i);
					Save();
					return new FBResult("true");
				}
			}
			return new FBResult(null, "(#100) Unknown request id: " + parts[0]);
		}
		if (method != HttpMethod.GET)
		{
			return new FBResult(null, "(#100) Unsupported " + method + " request: " + path);
		}

		Dictionary<string, object> user = FindUser(parts[0]);
		if (user == null)
		{
			return new FBResult(null, "(#803) Some of the aliases you requested do not exist: " + parts[0]);
		}
		if (parts.Length == 1)
		{
			Dictionary<string, object> answer = new Dictionary<string, object>(user);
			string fields;
			if (user == Me && args.TryGetValue("fields", out fields) && fields.Contains("friends"))
			{
				Dictionary<string, object> friends = new Dictionary<string, object>();
				friends["data"] = List("friends");
				answer["friends"] = friends;
			}
			return new FBResult(Json.Serialize(answer));
		}
		if (parts.Length == 2 && parts[1] == "picture")
		{
			return new FBResult("", null, new Texture2D(Arg(args, "width", 50), Arg(args, "height", 50)));
		}
		if (parts.Length == 2 && user == Me && (parts[1] == "friends" || parts[1] == "likes"))
		{
			return Page(List(parts[1]), "me/" + parts[1], args);
		}
		if (parts.Length == 2 && user == Me && parts[1] == "apprequests")
		{
			List<object> requests = new List<object>();
			foreach (object item in List("apprequests"))
			{
				Dictionary<string, object> request = new Dictionary<string, object>((Dictionary<string, object>)item);
				Dictionary<string, object> from = FindUser(request["from"] as string);
				request["from"] = from != null ? Reference(from) : null;
				request["to"] = Reference(Me);
				requests.Add(request);
			}
			return Page(requests, "me/apprequests", args);
		}
		return new FBResult(null, "(#100) Unknown path: " + path);
	}

	static int Arg(Dictionary<string, string> args, string key, int otherwise)
	{
		string text;
		int value;
		return args.TryGetValue(key, out text) && int.TryParse(text, out value) ? value : otherwise;
	}

	static FBResult Page(List<object> items, string path, Dictionary<string, string> args)
	{
		int offset = Math.Max(0, Arg(args, "offset", 0));
		int limit = Math.Max(1, Arg(args, "limit", Graph.ContainsKey("page_size") ? Convert.ToInt32(Graph["page_size"]) : 25));
		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["data"] = items.GetRange(Math.Min(offset, items.Count), Math.Max(0, Math.Min(limit, items.Count - offset)));
		if (offset + limit < items.Count)
		{
			Dictionary<string, object> paging = new Dictionary<string, object>();
			paging["next"] = GRAPH_URL + path + "?limit=" + limit + "&offset=" + (offset + limit);
			answer["paging"] = paging;
		}
		return new FBResult(Json.Serialize(answer));
	}

	/// <summary>Records a request sent to the given users (every friend when none are given).</summary>
	public static string SendRequest(string message, string[] to, string data, string title)
	{
		List<object> recipients = new List<object>();
		if (to != null && to.Length > 0)
		{
			recipients.AddRange(to);
		}
		else
		{
			foreach (object friend in List("friends"))
			{
				recipients.Add(((Dictionary<string, object>)friend)["id"]);
			}
		}
		string id = DateTime.UtcNow.Ticks.ToString();
		Dictionary<string, object> request = new Dictionary<string, object>();
		request["id"] = id;
		request["to"] = recipients;
		request["message"] = message;
		request["data"] = data;
		request["title"] = title;
		request["created_time"] = Now();
		List("sent").Add(request);
		Save();

		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["request"] = id;
		answer["to"] = recipients;
		return Json.Serialize(answer);
	}

	/// <summary>Records a post on the feed of toId (the player's own when empty).</summary>
	public static string Post(string toId, string link, string name, string caption, string description, string picture)
	{
		Dictionary<string, object> post = new Dictionary<string, object>();
		post["id"] = MeId + "_" + DateTime.UtcNow.Ticks;
		post["to"] = string.IsNullOrEmpty(toId) ? MeId : toId;
		post["link"] = link;
		post["name"] = name;
		post["caption"] = caption;
		post["description"] = description;
		post["picture"] = picture;
		post["created_time"] = Now();
		List("feed").Add(post);
		Save();

		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["id"] = post["id"];
		return Json.Serialize(answer);
	}
}

/// <summary>Hands FB.API's answers to their callbacks on the next frame.</summary>
class FacebookCallbackRunner : MonoBehaviour
{
	static FacebookCallbackRunner runner;
	static List<KeyValuePair<FacebookDelegate, FBResult>> waiting = new List<KeyValuePair<FacebookDelegate, FBResult>>();

	public static void Later(FacebookDelegate callback, FBResult result)
	{
		if (callback == null)
		{
			return;
		}
		waiting.Add(new KeyValuePair<FacebookDelegate, FBResult>(callback, result));
		if (runner == null)
		{
			GameObject go = new GameObject("FacebookCallbacks");
			DontDestroyOnLoad(go);
			runner = go.AddComponent<FacebookCallbackRunner>();
		}
	}

	private void Update()
	{
		// Answers queued by these callbacks wait for the next frame.
		List<KeyValuePair<FacebookDelegate, FBResult>> due = waiting;
		waiting = new List<KeyValuePair<FacebookDelegate, FBResult>>();
		foreach (KeyValuePair<FacebookDelegate, FBResult> entry in due)
		{
			try
			{
				entry.Key(entry.Value);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
