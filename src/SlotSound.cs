using UnityEngine;

public class SlotSound : MonoBehaviour 
{
	public void PlaySound() // called from animation frame
	{
		BoardAnimation anim = transform.parent.gameObject.GetComponent<BoardAnimation>();
		if (anim != null)
		{
		}
	}

	public void PlayDebrisSound() // called from animation frame
	{
		AudioController.Main.PlaySound("wall_break");
	}

	public void PlayFireballSound() // called from animation frame
	{
		AudioController.Main.PlaySound("fireball");
	}
}
