/*
 * Holds a level's ID and an unlocked flag, with no other logic.
 */
using UnityEngine;

public class MapLevelModel
{
	public int				levelID;
	private bool			mUnlocked;
	
	public bool Unlocked
	{
		get { return mUnlocked; }
		set { mUnlocked = value; }
	}
}
