// Stand-in for the UniWeb-style HTTP library (namespace HTTP): a plain replacement that sends real
// HTTP with HttpClient in the background. Request.RedirectBase (first read from the environment
// variable GAME_SERVER_URL, e.g. http://127.0.0.1:5080) sends every request there instead of the
// host the URL names, keeping the path and query, with the header X-Original-Host holding the
// host the URL named. Null means no redirect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace HTTP
{
	public class Request
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };

		static string redirectBase = Environment.GetEnvironmentVariable("GAME_SERVER_URL");

		/// <summary>
		/// Scheme, host and port that replace those of every URL (e.g. "http://127.0.0.1:5080");
		/// null or empty sends to the hosts the URLs name.
		/// </summary>
		public static string RedirectBase
		{
			get { return string.IsNullOrEmpty(redirectBase) ? null : redirectBase; }
			set { redirectBase = value; }
		}

		readonly string method;
		readonly string uri;
		byte[] bytes;
		public Headers headers = new Headers();
		/// <summary>Seconds; 0 or less waits as long as the server takes.</summary>
		public float timeout;

		volatile bool done;
		Task task;
		int sentFrame = -1;
		volatile float progress;
		Exception error;
		Response result;

		public Request(string method, string url)
		{
			this.method = method;
			this.uri = url;
		}

		/// <summary>The body, sent as UTF-8.</summary>
		public string Text
		{
			set { bytes = value == null ? null : Encoding.UTF8.GetBytes(value); }
		}

		/// <summary>
		/// As on a device, an answer comes a frame after the request at the earliest. The headless
		/// host's frames take no wall-clock time, so a later poll of a request still under way gives
		/// it up to a frame's worth of real time (50 ms), as a device's frame would.
		/// </summary>
		public bool isDone
		{
			get
			{
				if (UnityEngine.Time.frameCount == sentFrame)
					return false;
				if (!done && task != null)
					task.Wait(50);
				return done;
			}
		}

		public Exception exception
		{
			get { return error; }
		}

		public Response response
		{
			get { return result; }
		}

		/// <summary>Download progress from 0 to 1 (0 until the length is known).</summary>
		public float Progress
		{
			get { return progress; }
		}

		public void Send()
		{
			done = false;
			progress = 0;
			error = null;
			result = null;
			sentFrame = UnityEngine.Time.frameCount;
			task = Task.Run(Run);
		}

		async Task Run()
		{
			try
			{
				string url = uri;
				string originalHost = null;
				if (RedirectBase != null)
				{
					Uri named = new Uri(uri);
					originalHost = named.Host;
					url = RedirectBase.TrimEnd('/') + named.PathAndQuery;
				}

				HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
				if (bytes != null || method == "POST" || method == "PUT")
				{
					message.Content = new ByteArrayContent(bytes ?? new byte[0]);
				}
				foreach (KeyValuePair<string, string> h in headers.All)
				{
					if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
					{
						message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
				if (originalHost != null)
				{
					message.Headers.TryAddWithoutValidation("X-Original-Host", originalHost);
				}

				using (CancellationTokenSource cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
				using (HttpResponseMessage answer = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
				{
					long length = answer.Content.Headers.ContentLength ?? -1;
					MemoryStream body = new MemoryStream();
					using (Stream stream = await answer.Content.ReadAsStreamAsync(cancel.Token))
					{
						byte[] buffer = new byte[16384];
						int read;
						while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
						{
							body.Write(buffer, 0, read);
							if (length > 0)
							{
								progress = Math.Min(1f, (float)body.Length / length);
							}
						}
					}
					Response r = new Response();
					r.status = (int)answer.StatusCode;
					r.Bytes = body.ToArray();
					result = r;
					progress = 1;
				}
			}
			catch (Exception e)
			{
				error = e is TaskCanceledException ? new TimeoutException("The request timed out.", e) : e;
			}
			done = true;
		}
	}

	public class Headers
	{
		readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

		public void Add(string name, string value)
		{
			entries.Add(new KeyValuePair<string, string>(name, value));
		}

		internal List<KeyValuePair<string, string>> All
		{
			get { return entries; }
		}
	}

	public class Response
	{
		public int status;
		public byte[] Bytes;

		public string Text
		{
			get { return Bytes == null ? null : Encoding.UTF8.GetString(Bytes); }
		}
	}

	public static class URL
	{
		/// <summary>Form-url-encoding: spaces as '+', other reserved bytes as %XX.</summary>
		public static string Encode(string value)
		{
			return System.Net.WebUtility.UrlEncode(value);
		}
	}
}
