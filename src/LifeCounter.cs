/*
 * Shows the player's lives and the regeneration countdown, refreshing both from SaveData once a
 * second through an endless coroutine started in Start. When the stored life count differs from
 * the label, the label swaps at the middle of a short pulse on the sprite. Clicking logs the shown
 * values and opens the get-more-lives popup.
 */
using UnityEngine;
using System.Collections;

public class LifeCounter : MonoBehaviour 
{
	public PopupMenu popupMenu;
	public UILabel livesLabel;
	public UILabel timerLabel;
	public UISprite quantityPulseSprite;

	private void Start()
	{
		SaveData.UpdateLives();
		livesLabel.text = SaveData.Lives.ToString();
		NGUITools.SetActive(quantityPulseSprite.gameObject, false);	
		this.RefreshLabels();
		this.StartCoroutine(Timer());
	}
	
	private void RefreshLabels()
	{
		this.FormatTimerLabel(SaveData.RegenCounter);
		this.StartCoroutine(SetLivesLabel());
	}
	
	private IEnumerator SetLivesLabel()
	{
		// The label text doubles as the last shown value, so it must stay an integer.
		int shownLives = int.Parse(this.livesLabel.text);
		if (shownLives == SaveData.Lives)
			yield break;

		NGUITools.SetActive(this.quantityPulseSprite.gameObject, true);
		TweenPulse.Begin(this.quantityPulseSprite.gameObject, .5f, 1.25f);
		yield return new WaitForSeconds(.25f);
		this.livesLabel.text = SaveData.Lives.ToString();

		yield return new WaitForSeconds(.25f);
		NGUITools.SetActive(this.quantityPulseSprite.gameObject, false);
	}

	private void FormatTimerLabel(int seconds)
	{
		if (SaveData.Lives >= SaveData.LIFE_MAXIMUM)
			this.timerLabel.text = "FULL";
		else
			this.timerLabel.text = string.Format("{0:D2}:{1:D2}", seconds/60, seconds%60);
	}
	
	private IEnumerator Timer()
	{
		while (true)
		{
			yield return new WaitForSeconds(1);

			SaveData.UpdateLives();

			this.RefreshLabels();
		}
	}

	private void OnClick(GameObject go) 
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Map Screen - Life Counter Clicked", "Lives = " + livesLabel.text, "Timer = " + timerLabel.text);
		popupMenu.ShowGetMoreLives();
	}
}
