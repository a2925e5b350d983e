/*
 * Base of the game's managers. A scene may place one: it starts when it awakes. Otherwise the
 * first use of Instance finds the one object that holds T, or creates it (named after T). Either
 * way it is kept across scene loads, the static is set and then Init is called once. Init may
 * reach other singletons, and may reach this one back, which then already answers. OnDestroy
 * clears the static, so a later use creates a new one.
 */
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				T found = FindObjectOfType<T>();
				if (found == null)
				{
					found = new GameObject(typeof(T).Name).AddComponent<T>();
				}
				found.Register();
			}
			return instance;
		}
	}

	protected virtual void Awake()
	{
		Register();
	}

	// The first one to awake or be asked for is the instance, and is initialised once.
	private void Register()
	{
		if (instance == null)
		{
			DontDestroyOnLoad(gameObject);
			instance = (T)this;
			Init();
		}
	}

	protected virtual void Init()
	{
	}

	protected virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
