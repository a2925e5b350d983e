// Stand-in for NGUI's UIButtonMessage, UIButton and UISpriteAnimation (NGUI stand-in: a plain
// replacement that lets the game's code run headless).
using System.Collections.Generic;
using UnityEngine;

// On a click (the OnClick message, which the host's taps send) calls functionName on target (its own
// object when target is null), passing this GameObject; a receiver may take it or no parameter.
public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren = false;

	void OnClick()
	{
		if (!enabled || trigger != Trigger.OnClick || string.IsNullOrEmpty(functionName)) return;
		GameObject go = target != null ? target : gameObject;
		if (includeChildren)
		{
			foreach (Transform t in go.transform.GetComponentsInChildren<Transform>())
				t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}

// A button; one that is not enabled takes no clicks.
public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
}

// Cycles the UISprite on its object through the atlas sprites whose names start with namePrefix
// (in name order), framesPerSecond a second, while enabled.
public class UISpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;
	public string namePrefix = "";

	float mTime = 0f;
	int mIndex = 0;

	void Update()
	{
		UISprite sprite = GetComponent<UISprite>();
		if (sprite == null || sprite.atlas == null || framesPerSecond <= 0) return;
		List<string> frames = sprite.atlas.spriteNames.FindAll(delegate(string n) { return n.StartsWith(namePrefix); });
		if (frames.Count == 0) return;
		frames.Sort(string.CompareOrdinal);
		mTime += Time.deltaTime;
		float rate = 1f / framesPerSecond;
		while (mTime >= rate)
		{
			mTime -= rate;
			++mIndex;
		}
		mIndex %= frames.Count;
		sprite.spriteName = frames[mIndex];
	}
}
