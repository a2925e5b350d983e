/*
 * Scales a transform up and back down as an NGUI tween, relative to the scale it had when enabled.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Tween/Pulse")]
public class TweenPulse : UITweener {
	public float pulseAmount = 0;

	Vector3 		startScale;
	Transform 		mTrans;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public Vector3 scale { get { return cachedTransform.localScale; } set { cachedTransform.localScale = value; } }

	protected override void OnEnable () { base.OnEnable(); startScale = cachedTransform.localScale; }

	protected override void OnUpdate (float factor, bool isFinished) { 
		
		// The offset rises linearly to its peak at factor 0.5 and then falls back. With
		// pulseAmount 1.2, the scale reaches 1.2 times the start at the midpoint and equals the
		// start at 0 and 1.
		if (factor < 0.5f) {
			cachedTransform.localScale = startScale + (startScale * (pulseAmount - 1) * factor * 2);
		}
		else
			cachedTransform.localScale = startScale + (startScale * (pulseAmount - 1) * (1f - factor) * 2);
			
	}

	static public TweenPulse Begin (GameObject go, float duration, float scale) {
		TweenPulse comp = UITweener.Begin<TweenPulse>(go, duration);
		comp.pulseAmount = scale;
		return comp;
	}
}
