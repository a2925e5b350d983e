using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Game.Tests
{
	/// <summary>
	/// A package bucket on 127.0.0.1 that answers what the stand-in game server doesn't: each GET from
	/// a function of its path and query; the web service's POSTs are turned away (503), as from a
	/// server that is down.
	/// </summary>
	sealed class FakeBucket : IDisposable
	{
		public readonly string Url;
		readonly HttpListener listener = new HttpListener();

		public FakeBucket(Func<string, (int status, byte[] body)> answer)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(Url);
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); } catch (Exception) { return; }
					(int status, byte[] body) = context.Request.HttpMethod == "GET" ? answer(Uri.UnescapeDataString(context.Request.Url.PathAndQuery)) : (503, new byte[0]);
					context.Response.StatusCode = status;
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>A listing page of the given package files, each changed after the packages the game holds.</summary>
		public static (int, byte[]) Listing(bool truncated, params string[] files)
		{
			StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ListBucketResult><Name>match3-resources</Name><Marker></Marker><IsTruncated>" + (truncated ? "true" : "false") + "</IsTruncated>");
			foreach (string file in files)
			{
				xml.Append("<Contents><Key>dragonkingdoms/1.0.3/android/" + file + "</Key><LastModified>2030-01-01T00:00:00.000Z</LastModified></Contents>");
			}
			return (200, Encoding.UTF8.GetBytes(xml.Append("</ListBucketResult>").ToString()));
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
