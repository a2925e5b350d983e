// Stand-in for what the Unity player does around the scripts: the frame loop, the lifecycle messages, scenes
// and resources (engine stand-in: a plain replacement that lets the game's code run headless). The host drives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Hosting
{
	public static class Engine
	{
		public static float FixedStep = 1f / 30f;
		public static string DataPath = Environment.GetEnvironmentVariable("GAME_DATA_DIR") is string d && d != "" ? d : Path.Combine(Environment.CurrentDirectory, "save");
		public static bool DevelopmentBuild = Environment.GetEnvironmentVariable("GAME_DEVELOPMENT_BUILD") == "1";
		public static bool QuitRequested;
		public static int ScreenWidth = 640, ScreenHeight = 960;
		internal static readonly Action<string> StderrLog = s => Console.Error.WriteLine(s);
		public static Action<string> Log = Environment.GetEnvironmentVariable("GAME_LOG") == "1" ? StderrLog : null;
		public static List<Exception> Errors = new List<Exception>();
		public static List<string> OpenedUrls = new List<string>();

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static bool startDirty;
		static List<MonoBehaviour> deferred;
		static int deferDepth;
		static List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		static List<KeyValuePair<string, AsyncOperation>> pendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static double time, unscaledTime;
		internal static int frameCount;
		internal static float timeScale = 1f;
		static string currentScene = "";

		public static void Reset()
		{
			// An OnDestroy may make a new object (a manager asked for again): destroy until none is left.
			while (objects.Exists(go => !go.destroyed && (object)go.transform.parent == null))
				foreach (GameObject go in objects.ToArray())
					if (!go.destroyed && (object)go.transform.parent == null)
						DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			pendingStart.Clear();
			startDirty = false;
			deferred = null;
			deferDepth = 0;
			destroyQueue.Clear();
			pendingLoads.Clear();
			Coroutines.running.Clear();
			scenes.Clear();
			resources.Clear();
			Resources.placeholders.Clear();
			Errors.Clear();
			OpenedUrls.Clear();
			time = unscaledTime = 0;
			frameCount = 0;
			timeScale = 1f;
			QuitRequested = false;
			currentScene = "";
			Input.Clear();
			PlayerPrefs.Reload();
		}

		public static void Seed(int seed)
		{
			Random.seed = seed;
		}

		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
		}

		public static void RegisterResource(string path, Object asset)
		{
			resources[path] = asset;
		}

		public static GameObject CreatePrefab(string name)
		{
			GameObject go = new GameObject(name);
			go.assetRoot = true;
			return go;
		}

		public static void LoadScene(string name)
		{
			Load(name, false);
		}

		public static string CurrentScene
		{
			get { return currentScene; }
		}

		public static IEnumerable<GameObject> SceneRoots
		{
			get { return objects.Where(go => !go.destroyed && (object)go.transform.parent == null && !go.assetRoot).ToArray(); }
		}

		public static void PressKey(KeyCode key)
		{
			Input.Press(key);
		}

		public static void RunSeconds(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds / FixedStep - 1e-4);
			for (int i = 0; i < frames && !QuitRequested; i++)
				Step();
		}

		public static void Step()
		{
			frameCount++;
			unscaledTime += FixedStep;
			time += FixedStep * timeScale;
			Input.BeginFrame();
			if (pendingLoads.Count > 0)
			{
				KeyValuePair<string, AsyncOperation>[] loads = pendingLoads.ToArray();
				pendingLoads.Clear();
				foreach (KeyValuePair<string, AsyncOperation> l in loads)
				{
					Load(l.Key.Substring(1), l.Key[0] == '+');
					l.Value.done = true;
				}
			}
			RunStarts();
			Call("Update", true);
			Coroutines.Run(false);
			Call("LateUpdate", false);
			Coroutines.Run(true);
			for (int i = 0; i < destroyQueue.Count; i++)
			{
				if (destroyQueue[i].Value <= time + 1e-5)
				{
					Object o = destroyQueue[i].Key;
					destroyQueue.RemoveAt(i--);
					DestroyNow(o);
				}
			}
			objects.RemoveAll(go => go.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			Coroutines.Compact();
		}

		static void Call(string message, bool starts)
		{
			int n = behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				if (starts && startDirty)
					RunStarts();
				MonoBehaviour b = behaviours[i];
				if (!b.live || !b.started)
					continue;
				MethodInfo m = Messages.Find0(b.GetType(), message);
				if (m != null)
					Messages.Invoke(m, b, null);
			}
		}

		static void RunStarts()
		{
			while (startDirty)
			{
				startDirty = false;
				pendingStart.Sort((a, b) => a.id.CompareTo(b.id));
				foreach (MonoBehaviour b in pendingStart.ToArray())
				{
					if (b.destroyed || b.started)
						pendingStart.Remove(b);
					else if (b.live)
					{
						b.started = true;
						pendingStart.Remove(b);
						Messages.Send(b, "Start");
					}
				}
			}
		}

		internal static void Report(Exception e)
		{
			Errors.Add(e);
			Console.Error.WriteLine(e);
		}

		// ---- lifecycle ----

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (go == null || type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
			{
				Debug.LogError("AddComponent: can't add " + type);
				return null;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && go.GetComponent(t) == null)
						AddComponent(go, t);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			go.components.Add(c);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				behaviours.Add(b);
				if (deferDepth > 0)
				{
					b.deferred = true;
					deferred.Add(b);
				}
				else
					Activate(b);
			}
			return c;
		}

		// Awake (once, when the object is first active), then OnEnable.
		internal static void Activate(MonoBehaviour b)
		{
			if (b.destroyed || b.awoken || b.deferred || !b.go.InScene)
				return;
			b.awoken = true;
			pendingStart.Add(b);
			startDirty = true;
			Messages.Send(b, "Awake");
			Refresh(b);
		}

		// OnEnable or OnDisable when enabled && active in hierarchy changes.
		internal static void Refresh(MonoBehaviour b)
		{
			bool want = b.awoken && !b.destroyed && !b.dying && b.enabledValue && b.go.InScene;
			if (want == b.live)
				return;
			b.live = want;
			if (want)
				startDirty = true;
			Messages.Send(b, want ? "OnEnable" : "OnDisable");
		}

		internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null)
					continue;
				if (nowActive && !b.awoken)
					Activate(b);
				else
					Refresh(b);
				if (!nowActive)
					Coroutines.StopAll(b);
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelfValue)
					HierarchyActiveChanged(child.gameObject, nowActive);
		}

		internal static void BeginDefer()
		{
			if (deferDepth++ == 0)
				deferred = new List<MonoBehaviour>();
		}

		internal static void EndDefer()
		{
			if (--deferDepth > 0)
				return;
			List<MonoBehaviour> list = deferred;
			deferred = null;
			list.Sort((a, b) => a.id.CompareTo(b.id));
			foreach (MonoBehaviour b in list)
				b.deferred = false;
			foreach (MonoBehaviour b in list)
				Activate(b);
		}

		internal static void Destroy(Object obj, float delay)
		{
			if (obj == null)
				return;
			destroyQueue.Add(new KeyValuePair<Object, double>(obj, time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null || obj.dying)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				List<GameObject> all = new List<GameObject>();
				Subtree(go, all);
				foreach (GameObject g in all)
					g.dying = true;
				foreach (GameObject g in all)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour)
							Disable((MonoBehaviour)c);
				foreach (GameObject g in all)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour && ((MonoBehaviour)c).awoken)
							Messages.Send((MonoBehaviour)c, "OnDestroy");
				foreach (GameObject g in all)
				{
					foreach (Component c in g.components)
						c.destroyed = true;
					g.destroyed = true;
				}
				go.transform.Detach();
				return;
			}
			Component comp = obj as Component;
			if (comp is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
				return;
			}
			if (comp != null)
			{
				comp.dying = true;
				MonoBehaviour b = comp as MonoBehaviour;
				if (b != null)
				{
					Disable(b);
					if (b.awoken)
						Messages.Send(b, "OnDestroy");
				}
				comp.go.components.Remove(comp);
			}
			obj.destroyed = true;
		}

		static void Disable(MonoBehaviour b)
		{
			b.dying = true;
			Refresh(b);
			Coroutines.StopAll(b);
		}

		static void Subtree(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform t in go.transform.children)
				Subtree(t.gameObject, all);
		}

		// ---- scenes ----

		internal static void Load(string name, bool additive)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (!additive)
			{
				foreach (GameObject root in SceneRoots)
					if (!root.dontDestroy)
						DestroyNow(root);
				currentScene = name;
			}
			BeginDefer();
			try
			{
				build();
			}
			catch (Exception e)
			{
				Report(e);
			}
			EndDefer();
		}

		internal static AsyncOperation LoadAsync(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			pendingLoads.Add(new KeyValuePair<string, AsyncOperation>((additive ? "+" : "-") + name, op));
			return op;
		}

		internal static void Quit()
		{
			QuitRequested = true;
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.awoken && !b.destroyed && !b.go.IsAsset)
					Messages.Send(b, "OnApplicationQuit");
		}

		// ---- messages by name ----

		internal static void SendMessage(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			if (Deliver(go, name, value, hasValue) == 0 && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		// Calls the method on every script of an active object; returns how many received it.
		internal static int Deliver(GameObject go, string name, object value, bool hasValue)
		{
			if (go == null || !go.activeInHierarchy)
				return 0;
			int n = 0;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed)
					continue;
				MethodInfo m = Messages.Find(c.GetType(), name, value, hasValue);
				if (m == null)
					continue;
				n++;
				Messages.Invoke(m, c, value);
			}
			return n;
		}

		// ---- queries ----

		// The asset as the asked type: itself, or the component of that type on a prefab.
		internal static Object Fit(Object asset, Type type)
		{
			if (type == null || type.IsInstanceOfType(asset))
				return asset;
			GameObject go = asset as GameObject;
			if (go != null && typeof(Component).IsAssignableFrom(type))
				return go.GetComponent(type);
			return null;
		}

		internal static bool IsLive(GameObject go)
		{
			return !go.destroyed && go.InScene;
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (!IsLive(go))
					continue;
				if (type.IsInstanceOfType(go))
					yield return go;
				foreach (Component c in go.components.ToArray())
					if (!c.destroyed && type.IsInstanceOfType(c))
						yield return c;
			}
		}

		internal static GameObject FindGameObject(string path)
		{
			bool rooted = path.StartsWith("/");
			string[] parts = path.Trim('/').Split('/');
			foreach (GameObject go in objects)
			{
				if (go.name != parts[parts.Length - 1] || !IsLive(go))
					continue;
				Transform t = go.transform;
				int i = parts.Length - 2;
				for (; i >= 0; i--)
				{
					t = t.parent;
					if ((object)t == null || t.name != parts[i])
						break;
				}
				if (i < 0 && (!rooted || (object)t.parent == null))
					return go;
			}
			return null;
		}
	}
}
