using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
	/// <summary>
	/// One run of the game: sets the engine stand-in up, starts the game-server stand-in, registers
	/// the scenes and prefabs, loads "TitleScene" and carries out the host's commands.
	/// </summary>
	public class Session
	{
		public bool Quit { get { return Engine.QuitRequested; } }

		/// <summary>Where HTTP goes instead of the stand-in game server (the setting GAME_SERVER_URL); null starts the stand-in.</summary>
		public string ServerUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL") is string url && url != "" ? url : null;

		public void Start()
		{
			Engine.Reset();
			HTTP.Request.RedirectBase = ServerUrl ?? GameServer.Server.Start(System.IO.Path.Combine(Engine.DataPath, "server"));
			Scenes.Register();
			Engine.LoadScene("TitleScene");
			Engine.Step();
		}

		public void Stop()
		{
			GameServer.Server.Stop();
		}

		public string Execute(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				return "";
			}
			try
			{
				switch (words[0])
				{
				case "show":
					return Show();
				case "click":
					return Click(line.Trim().Substring(5).Trim());
				case "key":
					Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
					Engine.Step();
					return "";
				case "wait":
					Engine.RunSeconds(float.Parse(words[1], CultureInfo.InvariantCulture));
					return "";
				case "swipe":
					return Touches.Swipe(int.Parse(words[1]), int.Parse(words[2]), words[3]);
				case "tap":
					return Touches.Tap(int.Parse(words[1]), int.Parse(words[2]));
				case "drag":
					return Touches.Drag(float.Parse(words[1], CultureInfo.InvariantCulture));
				case "quit":
					Engine.QuitRequested = true;
					return "";
				default:
					return "unknown command: " + words[0] + "\n";
				}
			}
			catch (Exception e)
			{
				return "error: " + e.Message + "\n";
			}
		}

		/// <summary>What NGUI's UICamera does on a tap: OnClick on the active button of that name.</summary>
		public string Click(string name)
		{
			GameObject button = null;
			foreach (GameObject go in ActiveObjects())
			{
				if (Name(go) == name && Clickable(go))
				{
					button = go;
				}
			}
			if (button == null)
			{
				return Overworld.Click(name) ?? "no button " + name + "\n";
			}
			button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			Engine.Step();
			return "";
		}

		/// <summary>An object's name as the scene names it: a copy keeps the name of what it copies.</summary>
		public static string Name(GameObject go)
		{
			return go.name.EndsWith("(Clone)") ? go.name.Substring(0, go.name.Length - 7) : go.name;
		}

		static bool Clickable(GameObject go)
		{
			foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
			{
				UIButton button = behaviour as UIButton;
				if (button != null && !button.isEnabled)
				{
					return false;
				}
				if (behaviour.enabled && behaviour.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
				{
					return true;
				}
			}
			return false;
		}

		public static IEnumerable<GameObject> ActiveObjects()
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject root in Engine.SceneRoots)
			{
				Collect(root.transform, found);
			}
			return found;
		}

		static void Collect(Transform t, List<GameObject> found)
		{
			if (t == null || !t.gameObject.activeSelf)
			{
				return;
			}
			found.Add(t.gameObject);
			for (int i = 0; i < t.childCount; i++)
			{
				Collect(t.GetChild(i), found);
			}
		}

		public string Show()
		{
			StringBuilder sb = new StringBuilder();
			// Scenes after the first come in additively, so the game's SceneManager tells which is shown.
			SceneManager scenes = UnityEngine.Object.FindObjectOfType<SceneManager>();
			sb.Append("scene: ").Append(scenes != null ? scenes.CurrentScene : Engine.CurrentScene).Append('\n');
			List<string> buttons = new List<string>();
			foreach (GameObject go in ActiveObjects())
			{
				UILabel label = go.GetComponent<UILabel>();
				// The map's nodes are summed up by the map's own lines (`click Level N` taps one).
				if (label != null && label.enabled && !string.IsNullOrEmpty(label.text) && go.GetComponentInParent<MapNode>() == null)
				{
					sb.Append("label ").Append(Name(go)).Append(": ").Append(label.text.Replace("\n", " / ")).Append('\n');
				}
				if (Clickable(go) && !buttons.Contains(Name(go)) && go.GetComponentInParent<MapNode>() == null)
				{
					buttons.Add(Name(go));
				}
			}
			foreach (string popup in Popups())
			{
				sb.Append("popup: ").Append(popup).Append('\n');
			}
			sb.Append("buttons: ").Append(string.Join(", ", buttons)).Append('\n');
			sb.Append(Overworld.Show());
			sb.Append(Board.Show());
			sb.Append(Services());
			return sb.ToString();
		}

		/// <summary>What the outside services show over the game: ads, the achievements screen, a web view, the review prompt, the notifications.</summary>
		static string Services()
		{
			StringBuilder sb = new StringBuilder();
			foreach (GoogleMobileAds.Api.BannerView banner in GoogleMobileAds.Api.BannerView.All)
			{
				if (banner.IsShown)
				{
					sb.Append("banner ad: ").Append(banner.Position).Append('\n');
				}
			}
			if (ChartboostSDK.CBExternal.ShownCount > 0)
			{
				sb.Append("interstitial ads shown: ").Append(ChartboostSDK.CBExternal.ShownCount).Append('\n');
			}
			if (AdColony.VideosPlayed > 0)
			{
				sb.Append("video ads played: ").Append(AdColony.VideosPlayed).Append('\n');
			}
			if (PlayGameServices.AchievementsShown)
			{
				sb.Append("achievements shown\n");
			}
			if (EtceteraAndroid.InlineWebViewOpen || EtceteraAndroid.LastWebViewUrl != null)
			{
				sb.Append("web view: ").Append(EtceteraAndroid.LastWebViewUrl).Append('\n');
			}
			if (EtceteraAndroid.ReviewAsked)
			{
				sb.Append("review asked: ").Append(EtceteraAndroid.ReviewTitle).Append('\n');
			}
			foreach (EtceteraAndroid.Notification notification in EtceteraAndroid.Notifications)
			{
				sb.Append("notification scheduled: ").Append(notification.Title).Append(" at ").Append(notification.Due.ToString("yyyy-MM-dd HH:mm:ss")).Append('\n');
			}
			return sb.ToString();
		}

		/// <summary>The open popups: the active children of the GUI camera's first child.</summary>
		static IEnumerable<string> Popups()
		{
			List<string> names = new List<string>();
			foreach (Camera cam in Camera.allCameras)
			{
				if (cam.gameObject.layer == LayerMask.NameToLayer("GUI") && cam.transform.childCount > 0)
				{
					Transform panel = cam.transform.GetChild(0);
					for (int i = 0; i < panel.childCount; i++)
					{
						if (panel.GetChild(i).gameObject.activeSelf)
						{
							names.Add(Name(panel.GetChild(i).gameObject));
						}
					}
				}
			}
			return names;
		}
	}
}
