/*
 * Starts the postgame bonus cascade on M3Board. Madness stores the factor and sets the board and
 * objective flags. Normally it plays the sign, the music and the slide tween, and the stored
 * factor reaches TriggerPostgameCascade only when OnSlideReturn fires after the return tween. With
 * skipBonus it skips all of that and triggers the cascade at once with 0 instead of the stored
 * factor.
 */
using UnityEngine;

public class ZombieMadness : MonoBehaviour
{
	public Animator animator;
	public TweenPosition slideOut;
	public TweenPosition slideReturn;
	
	private int madness_factor;
	
	public void Madness ( int madness, bool skipBonus = false ) 
	{
		madness_factor = madness;
		M3Board.Main.BonusCascading = true;
        ObjectiveController.Main.MadnessStarted = true;

		if(!skipBonus)
		{
            animator.Play("sign");
            AudioController.Main.PlayMusic("madness_music", false);
			Activate();

			ObjectiveController.Main.powerUpContainer1.GetComponent<UISpriteAnimation>().enabled = true;
			ObjectiveController.Main.powerUpContainer2.GetComponent<UISpriteAnimation>().enabled = true;
			ObjectiveController.Main.powerUpContainer3.GetComponent<UISpriteAnimation>().enabled = true;
		}
		else
		{
			M3Board.Main.TriggerPostgameCascade(0);
		}
	}
	
	private void Activate ()
	{
		slideOut.enabled = true;
		slideOut.Reset();
		slideOut.Play(true);
	}
	
	void OnSlideOut ( UITweener obj )
	{
		slideReturn.enabled = true;
		slideReturn.Reset();
		slideReturn.Play(true);
	}
	
	void OnSlideReturn ( UITweener obj )
	{
		M3Board.Main.TriggerPostgameCascade(madness_factor);
	}
}
