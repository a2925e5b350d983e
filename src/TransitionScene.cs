/*
 * Runs a two-step scene change. LoadNextScene replaces everything with TransitionEndScene. A
 * TransitionScene that wakes with the static nextScene set then loads that scene additively,
 * records it on SceneManager, clears nextScene and starts its tween. DoneTransitioning clears the
 * loading flag and destroys this object.
 */
using UnityEngine;
using System.Collections;

public class TransitionScene : MonoBehaviour
{
	private static TransitionScene main = null;

	public static string nextScene;
	public UITweener tween;

	public static TransitionScene Main { get { return main; }}

	void Awake ()
	{
		main = this;

		// When nextScene is empty, waking does nothing beyond registering Main.
		if(!string.IsNullOrEmpty(nextScene))
			StartCoroutine(FinishTransition());
	}

	void LoadNextScene(UITweener tween)
	{
		StartCoroutine(StartTransition());
	}

	IEnumerator StartTransition()
	{
		yield return Application.LoadLevelAsync("TransitionEndScene");
	}

	IEnumerator FinishTransition()
	{
		yield return Application.LoadLevelAdditiveAsync(nextScene);

		SingletonMonoBehaviour<SceneManager>.Instance.CurrentScene = nextScene;
		nextScene = null;
		tween.enabled = true;
	}

	void DoneTransitioning(UITweener tween)
	{
		SingletonMonoBehaviour<SceneManager>.Instance.IsLoadingLevel = false;
		Destroy(gameObject);
	}
}
