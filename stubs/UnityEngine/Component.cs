// Stand-in for Unity's UnityEngine.Component (engine stand-in: a plain replacement that lets the game's code run headless)
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject
		{
			get { return go; }
		}

		public Transform transform
		{
			get { return go == null ? null : go.transform; }
		}

		public string tag
		{
			get { return go.tag; }
			set { go.tag = value; }
		}

		internal override string GetName()
		{
			return (object)go == null ? objectName : go.name;
		}

		internal override void SetName(string value)
		{
			if ((object)go == null)
				objectName = value;
			else
				go.name = value;
		}

		public T GetComponent<T>()
		{
			return go.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return go.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return go.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return go.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return go.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return go.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return go.GetComponentInParent<T>();
		}

		public void SendMessage(string methodName)
		{
			go.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			go.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			go.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			go.SendMessage(methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			go.BroadcastMessage(methodName);
		}

		public void BroadcastMessage(string methodName, object value)
		{
			go.BroadcastMessage(methodName, value);
		}

		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			go.BroadcastMessage(methodName, value, options);
		}

		// Unity 4 shortcut properties
		public Renderer renderer
		{
			get { return go.GetComponent<Renderer>(); }
		}

		public Camera camera
		{
			get { return go.GetComponent<Camera>(); }
		}

		public Collider collider
		{
			get { return go.GetComponent<Collider>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return go.GetComponent<ParticleSystem>(); }
		}

	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value)
					return;
				enabledValue = value;
				EnabledChanged();
			}
		}

		internal virtual void EnabledChanged()
		{
		}
	}
}
