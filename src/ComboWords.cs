/*
 * Shows a combo word by activating the animator's object, playing the state named by the word and
 * restarting the scale, position and alpha tweens from their start; OnFinish hides the object
 * again.
 */
using UnityEngine;

public class ComboWords : MonoBehaviour
{
	public Animator spriteAnimator;

	public TweenScale tweenScale;
	public TweenPosition tweenPosition;
	public TweenSpriteAlpha tweenAlpha;

	public void Animate(string word)
	{
		NGUITools.SetActive(spriteAnimator.gameObject, true);
		spriteAnimator.Play(word);

		tweenScale.Reset();
		tweenScale.enabled = true;
		tweenScale.Play(true);

		tweenPosition.Reset();
		tweenPosition.enabled = true;
		tweenPosition.Play(true);

		tweenAlpha.Reset();
		tweenAlpha.enabled = true;
		tweenAlpha.Play(true);
	}

	private void OnFinish()
	{
		NGUITools.SetActive(spriteAnimator.gameObject, false);
	}
}
