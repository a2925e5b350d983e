/*
 * Steps through help pages with only the current page active; moving past the last page closes the
 * panel and resets to page 0.
 */
using UnityEngine;

public class TutorialPanel : MonoBehaviour
{
	public GameObject[] pages;
	
	private int currentPage = 0;
	
	public void TogglePanel ( )
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Help Screen - Closed");
		currentPage = 0;
		OverlayPopup.Dismiss(this.gameObject);
	}

	public void ShowPage ( )
	{
		for(int i = 0; i < pages.Length; i++)
		{
			NGUITools.SetActive(pages[i], i == currentPage);
		}
	}

	void NextPage ( )
	{
		// The pre-increment advances currentPage before GotoPage checks it against the page count.
		GotoPage (++currentPage);
	}
	
	public void GotoPage ( int page )
	{
		if(page >= pages.Length)
		{
			TogglePanel();
		}
		else
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Help Screen - Page Changed", "Page = " + page);
			currentPage = page;
			ShowPage();
		}
	}
}
