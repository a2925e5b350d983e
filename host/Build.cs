using UnityEngine;

namespace Host
{
	/// <summary>Small helpers that lay out scene and prefab objects the way a scene file holds them.</summary>
	public static class Build
	{
		public static GameObject Go(string name, GameObject parent = null, bool active = true)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.parent = parent.transform;
				go.layer = parent.layer;
			}
			go.SetActive(active);
			return go;
		}

		public static UILabel Label(string name, GameObject parent, string text = "")
		{
			UILabel label = Go(name, parent).AddComponent<UILabel>();
			label.text = text;
			return label;
		}

		/// <summary>A button: a UIButtonMessage that sends functionName to target when clicked.</summary>
		public static GameObject Button(string name, GameObject parent, GameObject target, string functionName, bool active = true)
		{
			GameObject go = Go(name, parent, active);
			UIButtonMessage message = go.AddComponent<UIButtonMessage>();
			message.target = target;
			message.functionName = functionName;
			return go;
		}

		/// <summary>A tween that waits disabled until the code plays it, and then sends a callback.</summary>
		public static T Tween<T>(GameObject go, float duration, GameObject receiver, string callback) where T : UITweener
		{
			T tween = go.AddComponent<T>();
			tween.duration = duration;
			tween.eventReceiver = receiver;
			tween.callWhenFinished = callback;
			tween.enabled = false;
			return tween;
		}

		/// <summary>The NGUI root with the GUI camera; the camera's first child holds the popups, the second the screen.</summary>
		public static GameObject GuiRoot(out GameObject panel, out GameObject screen)
		{
			GameObject root = Go("UI Root");
			root.layer = LayerMask.NameToLayer("GUI");
			root.AddComponent<UIRoot>();
			GameObject cam = Go("Camera", root);
			cam.AddComponent<Camera>();
			panel = Go("Panel", cam);
			panel.AddComponent<UIPanel>();
			screen = Go("Screen", cam);
			return root;
		}

		public static void Prefab(string path, Object prefab)
		{
			UnityEngine.Hosting.Engine.RegisterResource(path, prefab);
		}
	}
}
