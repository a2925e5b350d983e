/*
 * Fades a SpriteRenderer's colour alpha from one value to another as an NGUI tween.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Tween/Sprite Alpha")]
public class TweenSpriteAlpha : UITweener {
	public float from = 1f;
	public float to = 1f;

	SpriteRenderer mSprite;

	public SpriteRenderer cachedSprite {
		get {
			if (mSprite == null) mSprite = GetComponent<SpriteRenderer>();
			if (mSprite == null) mSprite = GetComponentInChildren<SpriteRenderer>();
			return mSprite;
		}
	}

	public float alpha {
		get { return cachedSprite != null ? cachedSprite.color.a : 0f; }
		set {
			if (cachedSprite == null) return;
			Color c = cachedSprite.color;
			c.a = value;
			cachedSprite.color = c;
		}
	}

	protected override void OnUpdate (float factor, bool isFinished) { alpha = from + (to - from) * factor; }

	static public TweenSpriteAlpha Begin (GameObject go, float duration, float alpha) {
		TweenSpriteAlpha comp = UITweener.Begin<TweenSpriteAlpha>(go, duration);
		comp.from = comp.alpha;
		comp.to = alpha;
		return comp;
	}
}
