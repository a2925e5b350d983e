/*
 * Base of the game's managers. No scene places them: the first use of Instance finds the one
 * object that holds T, or creates it (named after T), keeps it across scene loads, sets the
 * static and then calls Init once. Init may reach other singletons, and may reach this one back,
 * which then already answers. OnDestroy clears the static, so a later use creates a new one.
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
				DontDestroyOnLoad(found.gameObject);
				instance = found;
				found.Init();
			}
			return instance;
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
