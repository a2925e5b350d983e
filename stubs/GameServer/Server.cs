// Stand-in for the game's web service and its package bucket (a plain local replacement on
// 127.0.0.1 with System.Net.HttpListener, that the HTTP stand-in sends every request to).
//
// Web service: POST <base>/<version>/<Service>/<Method> with a form-encoded body (RequestData.Text),
// answered with JSON { "response": { "success": true, "content": ... } }:
//   Client/GetUpdatedDicts   the tables of Data/server.json ("GameParameterDict": name -> value)
//   Progress/UpdateProgress  keeps the upload (session_log and play_log are JSON form fields)
//   Progress/GetProgress     [ { package, level, has_completed, high_score, high_stars } ] of the
//                            player's kept plays
//   Facebook/GetLeaderboard  { "content": [ { rank, facebook_id, value } ] } for one level: the
//                            player and the friends of the Facebook stand-in's graph, from the kept
//                            plays and the friends' scores in Data/server.json
// The player is the Facebook user of fb_token (the Facebook stand-in hands out "local-<user id>"),
// or else the device_id. Uploads are kept in memory and in game-server.json in the state folder.
//
// Bucket (X-Original-Host ending in s3.amazonaws.com, or any GET): GET /?prefix=P lists the keys
// under P (ListBucketResult), GET /<key> answers the object. The key "<game>/<rest>" is the file
// Data/bucket/<rest>, so one game's packages for client version V and platform A lie in
// Data/bucket/V/A/; LastModified is the file's last write time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public static class Server
	{
		const string TOKEN_PREFIX = "local-";
		const string MASTER = "master";

		static HttpListener listener;
		static Thread thread;
		static string baseUrl;
		static string statePath;
		static string dataFolder;
		static JsonObject data;
		static JsonArray uploads;
		static readonly object sync = new object();

		/// <summary>
		/// Starts the server on 127.0.0.1 (a free port when port is 0), keeping what it is sent in
		/// stateFolder; returns the base URL, e.g. "http://127.0.0.1:5080/".
		/// </summary>
		public static string Start(string stateFolder, int port = 0)
		{
			lock (sync)
			{
				if (listener != null)
				{
					return baseUrl;
				}
				Directory.CreateDirectory(stateFolder);
				statePath = Path.Combine(stateFolder, "game-server.json");
				dataFolder = Path.Combine(AppContext.BaseDirectory, "GameServer", "Data");
				data = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "server.json")));
				uploads = new JsonArray();
				if (File.Exists(statePath))
				{
					uploads = (JsonArray)JsonNode.Parse(File.ReadAllText(statePath))["uploads"];
				}
				if (port == 0)
				{
					TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
					probe.Start();
					port = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
				}
				baseUrl = "http://127.0.0.1:" + port + "/";
				listener = new HttpListener();
				listener.Prefixes.Add(baseUrl);
				listener.Start();
				HttpListener current = listener;
				thread = new Thread(() => Serve(current));
				thread.IsBackground = true;
				thread.Start();
				return baseUrl;
			}
		}

		public static void Stop()
		{
			lock (sync)
			{
				if (listener == null)
				{
					return;
				}
				listener.Close();
				listener = null;
			}
			thread.Join(2000);
		}

		static void Serve(HttpListener current)
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = current.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					string host = context.Request.Headers["X-Original-Host"] ?? "";
					if (host.EndsWith("s3.amazonaws.com") || context.Request.HttpMethod == "GET")
					{
						Bucket(context, host);
					}
					else
					{
						WebService(context);
					}
				}
				catch (Exception e)
				{
					try
					{
						Answer(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
					}
					catch (Exception)
					{
						// The client has gone or the answer was already sent.
					}
				}
			}
		}

		static void Answer(HttpListenerContext context, int status, string type, byte[] body)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = type;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		#region Web service

		static void WebService(HttpListenerContext context)
		{
			string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
			string route = path.Length >= 2 ? path[path.Length - 2] + "/" + path[path.Length - 1] : "";
			Dictionary<string, string> form = new Dictionary<string, string>();
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				foreach (string pair in reader.ReadToEnd().Split('&'))
				{
					int equals = pair.IndexOf('=');
					if (equals > 0)
					{
						form[WebUtility.UrlDecode(pair.Substring(0, equals))] = WebUtility.UrlDecode(pair.Substring(equals + 1));
					}
				}
			}
			string facebookId = FacebookId(form);
			JsonNode content;
			lock (sync)
			{
				switch (route)
				{
				case "Client/GetUpdatedDicts":
					content = new JsonObject { ["tables"] = data["tables"].DeepClone() };
					break;
				case "Progress/UpdateProgress":
					content = Keep(form, facebookId);
					break;
				case "Progress/GetProgress":
					content = Progress(facebookId, Field(form, "device_id"));
					break;
				case "Facebook/GetLeaderboard":
					if (facebookId == null)
					{
						Json(context, 403, false, "fb_token names no user");
						return;
					}
					content = Leaderboard(facebookId, Field(form, "package") ?? MASTER, int.Parse(form["level"]));
					break;
				default:
					Json(context, 404, false, "no such method: " + route);
					return;
				}
			}
			Json(context, 200, true, content);
		}

		static void Json(HttpListenerContext context, int status, bool success, JsonNode content)
		{
			JsonObject answer = new JsonObject { ["response"] = new JsonObject { ["success"] = success, ["content"] = content } };
			Answer(context, status, "application/json", Encoding.UTF8.GetBytes(answer.ToJsonString()));
		}

		static string Field(Dictionary<string, string> form, string key)
		{
			string value;
			return form.TryGetValue(key, out value) && value.Length > 0 ? value : null;
		}

		/// <summary>The Facebook user whose token the request carries, or null.</summary>
		static string FacebookId(Dictionary<string, string> form)
		{
			string token = Field(form, "fb_token");
			return token != null && token.StartsWith(TOKEN_PREFIX) && token.Length > TOKEN_PREFIX.Length ? token.Substring(TOKEN_PREFIX.Length) : null;
		}

		static JsonNode Keep(Dictionary<string, string> form, string facebookId)
		{
			JsonObject upload = new JsonObject { ["received"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"), ["facebook_id"] = facebookId };
			foreach (KeyValuePair<string, string> field in form)
			{
				upload[field.Key] = field.Key.EndsWith("_log") ? JsonNode.Parse(field.Value) : JsonValue.Create(field.Value);
			}
			uploads.Add(upload);
			File.WriteAllText(statePath, new JsonObject { ["uploads"] = uploads.DeepClone() }.ToJsonString());
			return null;
		}

		/// <summary>The best won score and stars of each level the player has, keyed "package/level".</summary>
		static Dictionary<string, int[]> Best(string facebookId, string deviceId)
		{
			Dictionary<string, int[]> best = new Dictionary<string, int[]>();
			foreach (JsonNode upload in uploads)
			{
				bool mine = facebookId != null ? (string)upload["facebook_id"] == facebookId : deviceId != null && (string)upload["device_id"] == deviceId;
				if (!mine || !(upload["play_log"] is JsonArray plays))
				{
					continue;
				}
				foreach (JsonNode play in plays)
				{
					string key = ((string)play["package"] ?? MASTER) + "/" + int.Parse((string)play["level"]);
					int[] entry;
					if (!best.TryGetValue(key, out entry))
					{
						entry = new int[3];
						best.Add(key, entry);
					}
					if ((string)play["outcome"] == "won")
					{
						entry[0] = 1;
						entry[1] = Math.Max(entry[1], int.Parse((string)play["score"]));
						entry[2] = Math.Max(entry[2], int.Parse((string)play["stars"]));
					}
				}
			}
			return best;
		}

		static JsonNode Progress(string facebookId, string deviceId)
		{
			JsonArray list = new JsonArray();
			foreach (KeyValuePair<string, int[]> entry in Best(facebookId, deviceId))
			{
				int slash = entry.Key.LastIndexOf('/');
				list.Add(new JsonObject
				{
					["package"] = entry.Key.Substring(0, slash),
					["level"] = int.Parse(entry.Key.Substring(slash + 1)),
					["has_completed"] = entry.Value[0] == 1,
					["high_score"] = entry.Value[1],
					["high_stars"] = entry.Value[2]
				});
			}
			return list;
		}

		/// <summary>
		/// The friends of the Facebook stand-in's graph (Facebook/graph.json beside the assembly)
		/// when its "me" is this user, else the users of the data file's friend_scores.
		/// </summary>
		static List<string> Friends(string facebookId)
		{
			List<string> friends = new List<string>();
			string graphPath = Path.Combine(AppContext.BaseDirectory, "Facebook", "graph.json");
			if (File.Exists(graphPath))
			{
				JsonNode graph = JsonNode.Parse(File.ReadAllText(graphPath));
				if ((string)graph["me"]["id"] == facebookId)
				{
					foreach (JsonNode friend in (JsonArray)graph["friends"])
					{
						friends.Add((string)friend["id"]);
					}
				}
				return friends;
			}
			foreach (KeyValuePair<string, JsonNode> friend in (JsonObject)data["friend_scores"])
			{
				friends.Add(friend.Key);
			}
			return friends;
		}

		static JsonNode Leaderboard(string facebookId, string package, int level)
		{
			List<KeyValuePair<string, int>> scores = new List<KeyValuePair<string, int>>();
			foreach (string friend in Friends(facebookId))
			{
				int score = 0;
				if (data["friend_scores"][friend]?[package] is JsonArray list && level >= 1 && level <= list.Count)
				{
					score = (int)list[level - 1];
				}
				int[] kept;
				if (Best(friend, null).TryGetValue(package + "/" + level, out kept))
				{
					score = Math.Max(score, kept[1]);
				}
				if (score > 0)
				{
					scores.Add(new KeyValuePair<string, int>(friend, score));
				}
			}
			int[] mine;
			scores.Add(new KeyValuePair<string, int>(facebookId, Best(facebookId, null).TryGetValue(package + "/" + level, out mine) ? mine[1] : 0));
			// A stable sort: the player comes after friends with the same score.
			List<KeyValuePair<string, int>> ranked = new List<KeyValuePair<string, int>>();
			foreach (KeyValuePair<string, int> entry in scores)
			{
				int at = 0;
				while (at < ranked.Count && ranked[at].Value >= entry.Value)
				{
					at++;
				}
				ranked.Insert(at, entry);
			}
			JsonArray entries = new JsonArray();
			for (int i = 0; i < ranked.Count; i++)
			{
				entries.Add(new JsonObject { ["rank"] = i + 1, ["facebook_id"] = ranked[i].Key, ["value"] = ranked[i].Value });
			}
			return new JsonObject { ["content"] = entries };
		}

		#endregion

		#region Bucket

		static void Bucket(HttpListenerContext context, string host)
		{
			string bucketFolder = Path.GetFullPath(Path.Combine(dataFolder, "bucket"));
			string key = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
			if (key.Length > 0)
			{
				int slash = key.IndexOf('/');
				string file = Path.GetFullPath(Path.Combine(bucketFolder, key.Substring(slash + 1)));
				if (slash <= 0 || !file.StartsWith(bucketFolder + Path.DirectorySeparatorChar) || !File.Exists(file))
				{
					Answer(context, 404, "application/xml", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>NoSuchKey</Code><Key>" + SecurityElement.Escape(key) + "</Key></Error>"));
					return;
				}
				Answer(context, 200, "application/octet-stream", File.ReadAllBytes(file));
				return;
			}

			string prefix = context.Request.QueryString["prefix"] ?? "";
			string marker = context.Request.QueryString["marker"] ?? "";
			string game = prefix.Contains("/") ? prefix.Substring(0, prefix.IndexOf('/')) : prefix;
			List<string> keys = new List<string>();
			if (game.Length > 0 && Directory.Exists(bucketFolder))
			{
				foreach (string file in Directory.GetFiles(bucketFolder, "*", SearchOption.AllDirectories))
				{
					string fileKey = game + "/" + Path.GetRelativePath(bucketFolder, file).Replace(Path.DirectorySeparatorChar, '/');
					if (fileKey.StartsWith(prefix, StringComparison.Ordinal) && string.CompareOrdinal(fileKey, marker) > 0)
					{
						keys.Add(fileKey);
					}
				}
			}
			keys.Sort(string.CompareOrdinal);
			StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ListBucketResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\">");
			xml.Append("<Name>").Append(SecurityElement.Escape(host.Split('.')[0])).Append("</Name>");
			xml.Append("<Prefix>").Append(SecurityElement.Escape(prefix)).Append("</Prefix>");
			xml.Append("<Marker>").Append(SecurityElement.Escape(marker)).Append("</Marker>");
			xml.Append("<MaxKeys>1000</MaxKeys><IsTruncated>false</IsTruncated>");
			foreach (string fileKey in keys)
			{
				FileInfo info = new FileInfo(Path.Combine(bucketFolder, fileKey.Substring(game.Length + 1)));
				xml.Append("<Contents><Key>").Append(SecurityElement.Escape(fileKey)).Append("</Key>");
				xml.Append("<LastModified>").Append(info.LastWriteTimeUtc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'")).Append("</LastModified>");
				xml.Append("<Size>").Append(info.Length).Append("</Size></Contents>");
			}
			xml.Append("</ListBucketResult>");
			Answer(context, 200, "application/xml", Encoding.UTF8.GetBytes(xml.ToString()));
		}

		#endregion
	}
}
