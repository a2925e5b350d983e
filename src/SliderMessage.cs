/*
 * Shows queued messages one at a time by sliding a label out and back. Update starts the next
 * message only while mAnimating is false. The slideOut tween must call OnSlideOut to start the
 * return, and slideReturn must call OnSlideReturn to clear mAnimating, or the queue stalls after
 * the first message.
 */
using UnityEngine;

public class SliderMessage : MonoBehaviour
{
	public TweenPosition slideOut;
	public TweenPosition slideReturn;
	
	public UILabel label;

	private bool mAnimating = false;
	
	private BetterList<string> MessageQueue = new BetterList<string>();
	
	public void Enqueue ( string message )
	{
		MessageQueue.Add(message);
	}
	
	void Update ( )
	{
		if ( MessageQueue.size > 0 && !mAnimating )
		{
			Activate(MessageQueue[0]);
			MessageQueue.RemoveAt(0);
			mAnimating = true;
		}
	}

	private void Activate (string message)
	{
		slideOut.enabled = true;
		slideOut.Reset();
		slideOut.Play(true);
		if(label != null)
		{
			label.text = message;
		}
	}
	
	void OnSlideOut ( UITweener obj )
	{
		slideReturn.enabled = true;
		slideReturn.Reset();
		slideReturn.Play(true);
	}
	
	void OnSlideReturn ( UITweener obj )
	{
		mAnimating = false;
	}
	
	
}
