// Stand-in for NGUI's UITweener (NGUI stand-in: a plain replacement that lets the game's code run headless).
// Moves a factor from 0 to 1 (or back) over duration seconds each frame, shaped by method, and hands it
// to OnUpdate. A Once tween that reaches its end disables itself first, then calls onFinished(this),
// then sends callWhenFinished to eventReceiver with the tweener, so a callback may restart the tween.
using System;
using UnityEngine;
using AnimationOrTween;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
	public enum Style { Once, Loop, PingPong }

	public delegate void OnFinished(UITweener tween);

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float delay = 0f;
	public float duration = 1f;
	public GameObject eventReceiver;
	public string callWhenFinished;
	public OnFinished onFinished;

	bool mStarted = false;
	bool mReverse = false;
	float mWait = 0f;
	float mFactor = 0f;

	// Change of the factor per second; negative while playing in reverse.
	public float amountPerDelta
	{
		get
		{
			float a = duration > 0f ? 1f / duration : 1000f;
			return mReverse ? -a : a;
		}
	}

	public float factor { get { return mFactor; } }

	public Direction direction { get { return mReverse ? Direction.Reverse : Direction.Forward; } }

	protected virtual void OnEnable() { }

	protected void Update()
	{
		float delta = Time.deltaTime;
		if (!mStarted)
		{
			mStarted = true;
			mWait = delay;
		}
		if (mWait > 0f)
		{
			mWait -= delta;
			if (mWait > 0f) return;
			delta = -mWait;
		}

		mFactor += amountPerDelta * delta;

		if (style == Style.Loop)
		{
			if (mFactor > 1f || mFactor < 0f) mFactor -= (float)Math.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - (float)Math.Floor(mFactor));
				mReverse = true;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= (float)Math.Floor(mFactor);
				mReverse = false;
			}
		}

		if (style == Style.Once && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = mFactor > 1f ? 1f : 0f;
			Sample(mFactor, true);
			enabled = false;
			if (onFinished != null) onFinished(this);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	public void Sample(float factor, bool isFinished)
	{
		float val = factor < 0f ? 0f : (factor > 1f ? 1f : factor);
		if (method == Method.EaseIn) val = 1f - (float)Math.Sin(0.5 * Math.PI * (1f - val));
		else if (method == Method.EaseOut) val = (float)Math.Sin(0.5 * Math.PI * val);
		else if (method == Method.EaseInOut) val = val - (float)(Math.Sin(2.0 * Math.PI * val) / (2.0 * Math.PI));
		OnUpdate(val, isFinished);
	}

	public void Play(bool forward)
	{
		mReverse = !forward;
		enabled = true;
	}

	// Back to the start of the current direction (0 forward, 1 in reverse); the delay counts again.
	public void Reset()
	{
		mStarted = false;
		mFactor = mReverse ? 1f : 0f;
		Sample(mFactor, false);
	}

	// Turns the direction around from where the tween stands and plays on.
	public void Toggle()
	{
		mReverse = mFactor > 0f ? !mReverse : false;
		enabled = true;
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	// Gets or adds T on go and starts it forward from 0 as a Once tween with no callbacks.
	static public T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mReverse = false;
		comp.style = Style.Once;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.onFinished = null;
		comp.enabled = true;
		return comp;
	}
}

namespace AnimationOrTween
{
	public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
}
