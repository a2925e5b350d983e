/*
 * Tutorial element that shows or hides itself when given its matching code. It shows at most once,
 * because mShown stays true even after a later hide.
 */
using UnityEngine;

public class TutorialPiece : MonoBehaviour
{
	public string showCode;
	public string hideCode;
	
	public bool showImmediately;
	
	private bool mShown = false;
	
	void Awake ()
	{
		if(!showImmediately)
		{
			Hide ( );
		}
	}
	
	public void Command ( string code )
	{
		if(code == showCode)
		{
			if(!mShown)
			{
				Show ();
				mShown = true;
			}
		}
		else if(code == hideCode)
		{
			Hide();
		}
	}
	

	void Show ( )
	{
		NGUITools.SetActive(gameObject, true);
	}
	
	void Hide ( )
	{
		NGUITools.SetActive(gameObject, false);
	}
}
