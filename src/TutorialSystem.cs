/*
 * Forwards a tutorial code to each direct child holding a TutorialPiece. Main is the most recently
 * awakened instance and is null before any Awake.
 */
using UnityEngine;

public class TutorialSystem : MonoBehaviour
{
	#region singleton

	private static TutorialSystem main = null;
	
	void Awake ()
	{
		main = this;
	}
	
	public static TutorialSystem Main
	{
		get { return main; }
	}
	
	#endregion
	
	public void Command ( string code )
	{
		foreach(Transform child in transform)
		{
			TutorialPiece piece = child.gameObject.GetComponent<TutorialPiece>();
			if(piece != null)
			{
				piece.Command(code);
			}
		}
	}
}
