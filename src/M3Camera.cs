/*
 * Keeps one active board camera and shakes it together with the background texture. The static
 * main is replaced on each Awake, with any earlier instance's GameObject destroyed, and Create
 * builds a fresh one from the M3Camera resource under the BoardSpawn object. Shake waits for the
 * delay, starts ping-pong position tweens on both the camera and the background, then schedules
 * StopShake, which disables those tweens and moves both back to the origin.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Handles screen-related transformations.
/// </summary>
[ExecuteInEditMode]
public class M3Camera : MonoBehaviour {

    UITexture backgroundTexture;
    
	private static M3Camera main = null;

	void Awake()
	{
		if (main != null && main != this)
		{
			NGUITools.Destroy(main.gameObject);
		}

		main = this;
	}

	void OnDestroy()
	{
		if (main == this)
		{
			main = null;
		}
	}

	public static M3Camera Main
	{
		get { return main; }
	}

	public static M3Camera Create()
	{
		// remove the existing camera, if any
		if (main != null)
		{
			NGUITools.Destroy(main.gameObject);
		}

		// find where the camera should go
		GameObject boardSpawn = GameObject.Find("BoardSpawn");

		// add the camera
		main = NGUITools.AddChild(boardSpawn,Resources.Load("M3Camera") as GameObject).GetComponent<M3Camera>();
		return main;
	}

    public void Shake(float delay = 0.0f, float duration = 0.5f)
    {
        if (backgroundTexture == null)
        {
            // Looked up by name on the first call and cached, and the shake coroutines rely on it,
            // so the Background Display object must exist by then.
            backgroundTexture = GameObject.Find("Background Display").GetComponent<UITexture>();
        }

        StartCoroutine(StartShake(delay, duration));
    }

    private IEnumerator StartShake(float delay, float duration)
    {
        yield return new WaitForSeconds(delay);

        // Each tween swings between x = -5 and x = +5 over 0.025 seconds in ping-pong, which reads
        // as a rapid shake.
        TweenPosition cameraShake = TweenPosition.Begin(this.gameObject, 0.025f, new Vector3(5, 0, 0));
        cameraShake.from = new Vector3(-5, 0, 0);
        cameraShake.method = UITweener.Method.Linear;
        cameraShake.style = UITweener.Style.PingPong;

        TweenPosition backgroundShake = TweenPosition.Begin(backgroundTexture.gameObject, 0.025f, new Vector3(5, 0, 0));
        backgroundShake.from = new Vector3(-5, 0, 0);
        backgroundShake.method = UITweener.Method.Linear;
        backgroundShake.style = UITweener.Style.PingPong;

        // Cancelling any pending StopShake before starting a new one makes an overlapping shake
        // end duration seconds after the newest start rather than at the earlier deadline. Both
        // calls use the string name, which StopCoroutine needs in order to find it.
        StopCoroutine("StopShake");
        StartCoroutine("StopShake", duration);
    }

    private IEnumerator StopShake(float duration)
    {
        yield return new WaitForSeconds(duration);

        TweenPosition cameraShake = gameObject.GetComponent<TweenPosition>();
        cameraShake.enabled = false;

        TweenPosition backgroundShake = backgroundTexture.GetComponent<TweenPosition>();
        backgroundShake.enabled = false;

        // The tweens are only disabled, so both positions are reset to zero here to undo the
        // offset they left behind.
        transform.localPosition = Vector3.zero;
        backgroundTexture.transform.localPosition = Vector3.zero;
    }
}
