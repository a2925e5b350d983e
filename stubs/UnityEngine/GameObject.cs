// Stand-in for Unity's UnityEngine.GameObject (engine stand-in: a plain replacement that lets the game's code run headless)
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool dontDestroy;
		internal bool assetRoot;
		Transform transformValue;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			objectName = name;
			transformValue = new Transform();
			transformValue.go = this;
			components.Add(transformValue);
			Engine.objects.Add(this);
		}

		public GameObject(string name, params Type[] types) : this(name)
		{
			foreach (Type t in types)
				AddComponent(t);
		}

		public Transform transform
		{
			get { return transformValue; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return activeSelfValue; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform p = transformValue.parent;
				return activeSelfValue && ((object)p == null || p.gameObject.activeInHierarchy);
			}
		}

		internal bool IsAsset
		{
			get { return transformValue.root.gameObject.assetRoot; }
		}

		// Active in a scene: scripts get messages (an asset's never do).
		internal bool InScene
		{
			get { return activeInHierarchy && !IsAsset; }
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfValue)
				return;
			bool before = activeInHierarchy;
			activeSelfValue = value;
			if (before != activeInHierarchy)
				Engine.HierarchyActiveChanged(this, !before);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			return Engine.AddComponent(this, type);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			Collect(typeof(T), false, true, list);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component GetComponentInChildren(Type type)
		{
			List<Component> list = new List<Component>();
			Collect(type, true, false, list);
			return list.Count > 0 ? list[0] : null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(typeof(T), true, includeInactive, list);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transformValue; (object)t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy)
					continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		internal void Collect<T>(Type type, bool deep, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					list.Add((T)(object)c);
			if (deep)
				foreach (Transform child in transformValue.children.ToArray())
					child.gameObject.Collect(type, true, includeInactive, list);
		}

		public void SendMessage(string methodName)
		{
			Engine.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			Engine.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			Engine.SendMessage(this, methodName, null, false, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Engine.SendMessage(this, methodName, value, true, options);
		}

		public void BroadcastMessage(string methodName)
		{
			Broadcast(methodName, null, false, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object value)
		{
			Broadcast(methodName, value, true, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			Broadcast(methodName, null, false, options);
		}

		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			Broadcast(methodName, value, true, options);
		}

		void Broadcast(string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			int received = 0;
			foreach (Transform t in GetComponentsInChildren<Transform>())
				received += Engine.Deliver(t.gameObject, methodName, value, hasValue);
			if (received == 0 && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			return Engine.FindGameObject(name);
		}

		// Unity 4 shortcut properties
		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}

	}
}
