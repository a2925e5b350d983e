/*
 * Popup for when moves, time or fire reach their limit, offering a paid continue, an ad-based
 * continue, or giving up. limitType picks one of three branches in each method: OnEnable fills the
 * labels from GameParameters, PlayOn buys through CurrencyManager, FreeMoves goes through a video
 * ad, and EndGame ends the level. The paid and free paths pass a callback that tells
 * ObjectiveController.Main to continue and then hides the panel, so the panel stays open until
 * CurrencyManager invokes that callback. Each button path first logs a Flurry event with the level
 * and coin balance.
 */
using UnityEngine;

public class PreResultsPanel : MonoBehaviour 
{
	/// <summary>
	/// Selects which text, GameParameters keys and purchase call each method uses; a value outside
	/// these three leaves OnEnable's labels unchanged and makes PlayOn and FreeMoves do nothing.
	/// </summary>
	public enum LimitType
	{
		Moves,
		Time,
		Fire
	}
	
	public LimitType limitType;
	
	public UILabel titleLabel;
	
	public UIButton freeMovesButton;
	public UILabel freeMovesLabel;
	
	public UILabel buyMovesLabel;
	public UILabel buyCostLabel;

	/// <summary>
	/// Runs each time the panel is activated, so the labels are rebuilt from current GameParameters
	/// and the current ContinueCostMultiplier on every show.
	/// </summary>
	void OnEnable ()
	{
		if(limitType == LimitType.Moves)
		{
			titleLabel.text = "YOU ARE OUT OF MOVES!";
			// Amounts are read as strings for these labels but as ints in the PlayOn and FreeMoves
			// callbacks, so the label matches what is granted only if the stored value reads the
			// same both ways.
			freeMovesLabel.text = "GET "+SingletonMonoBehaviour<GameParameters>.Instance.GetStringValue(GameParameters.Key.FreeAmountForExtraMoves) + " FREE MOVES";
			buyMovesLabel.text = "BUY "+SingletonMonoBehaviour<GameParameters>.Instance.GetStringValue(GameParameters.Key.PaidAmountForExtraMoves) + " MORE MOVES";
			// The displayed cost is the base float cost times ContinueCostMultiplier, truncated by
			// the int cast: a cost of 90 with multiplier 1.5 shows 135, and 95 with 1.5 (142.5)
			// shows 142.
			buyCostLabel.text = ((int)(SingletonMonoBehaviour<GameParameters>.Instance.GetFloatValue(GameParameters.Key.CostForExtraMoves) * ObjectiveController.Main.ContinueCostMultiplier)).ToString();
		}
		else if(limitType == LimitType.Time)
		{
			titleLabel.text = "YOU ARE OUT OF TIME!";
			freeMovesLabel.text = "GET "+SingletonMonoBehaviour<GameParameters>.Instance.GetStringValue(GameParameters.Key.FreeAmountForExtraTime) + " FREE SECONDS";
			buyMovesLabel.text = "BUY "+SingletonMonoBehaviour<GameParameters>.Instance.GetStringValue(GameParameters.Key.PaidAmountForExtraTime) + " MORE SECONDS";
			buyCostLabel.text = ((int)(SingletonMonoBehaviour<GameParameters>.Instance.GetFloatValue(GameParameters.Key.CostForExtraTime) * ObjectiveController.Main.ContinueCostMultiplier)).ToString();
		}
		else if(limitType == LimitType.Fire)
		{
			titleLabel.text = "TOO MUCH FIRE!";
			// The free fire amount is a fraction, multiplied by 100 and rounded to no decimals, so
			// 0.25 shows as CLEAR 25% OF FIRE FOR FREE.
			freeMovesLabel.text = "CLEAR "+(SingletonMonoBehaviour<GameParameters>.Instance.GetFloatValue(GameParameters.Key.FreeAmountForClearFire)*100f).ToString("0") + "% OF FIRE FOR FREE";
			// This label names no amount, while PlayOn passes the int PaidAmountForClearFire to
			// ClearFireAndPlayOn.
			buyMovesLabel.text = "CLEAR ALL FIRE";
			buyCostLabel.text = ((int)(SingletonMonoBehaviour<GameParameters>.Instance.GetFloatValue(GameParameters.Key.CostForClearFire) * ObjectiveController.Main.ContinueCostMultiplier)).ToString();
		}
	}
	
	/// <summary>
	/// Flips the panel's active state. Every success callback and EndGame call it to close the
	/// panel, so calling it while the panel is hidden would show it instead.
	/// </summary>
	public void TogglePanel ( )
	{
		NGUITools.SetActive(this.gameObject, !NGUITools.GetActive(this.gameObject));
	}

	/// <summary>
	/// Handler for the paid continue; each purchase call receives the same ContinueCostMultiplier
	/// that OnEnable used for the displayed cost.
	/// </summary>
	void PlayOn()
	{
		if(limitType == LimitType.Moves)
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Moves Popup - Buy Moves Clicked", "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance);
			// The callback runs only when CurrencyManager invokes it; it resumes play with the
			// paid move count read as an int, then closes the panel.
			SingletonMonoBehaviour<CurrencyManager>.Instance.BuyExtraMoves(() => {
				ObjectiveController.Main.PlayOn(SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.PaidAmountForExtraMoves));
				TogglePanel();
			}, ObjectiveController.Main.ContinueCostMultiplier);
		}
		else if(limitType == LimitType.Time)
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Time Popup - Buy Time Clicked", "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance);
			SingletonMonoBehaviour<CurrencyManager>.Instance.BuyExtraTime(() => {
				ObjectiveController.Main.PlayOn(SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.PaidAmountForExtraTime));
				TogglePanel();
			}, ObjectiveController.Main.ContinueCostMultiplier);
		}
		else if(limitType == LimitType.Fire)
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Too Much Fire Popup - Buy Clear Fire Clicked", "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance);
			SingletonMonoBehaviour<CurrencyManager>.Instance.BuyClearFire(() => {
				// The paid path passes the int PaidAmountForClearFire here, while FreeMoves passes
				// the float fraction FreeAmountForClearFire to the same ClearFireAndPlayOn.
				ObjectiveController.Main.ClearFireAndPlayOn(SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.PaidAmountForClearFire));
				TogglePanel();
			}, ObjectiveController.Main.ContinueCostMultiplier);
		}
	}

	/// <summary>
	/// Handler for the ad-based continue. Availability is checked before any ad call; when no video
	/// ad is available, a message popup appears instead and play does not resume.
	/// </summary>
	void FreeMoves()
	{
		if(SingletonMonoBehaviour<CurrencyManager>.Instance.IsVideoAdAvailable)
		{
			if(limitType == LimitType.Moves)
			{
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Moves Popup - Watch Ads Clicked", "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance);
				SingletonMonoBehaviour<CurrencyManager>.Instance.GetFreeMoves(() => {
					ObjectiveController.Main.PlayOn(SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.FreeAmountForExtraMoves));
					TogglePanel();
				});
			}
			else if(limitType == LimitType.Time)
			{
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Time Popup - Watch Ads Clicked", "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance);
				SingletonMonoBehaviour<CurrencyManager>.Instance.GetFreeTime(() =>
				{
					ObjectiveController.Main.PlayOn(SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.FreeAmountForExtraTime));
					TogglePanel();
				});
			}
			else if(limitType == LimitType.Fire)
			{
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Too Much Fire Popup - Watch Ads Clicked", "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance);
				SingletonMonoBehaviour<CurrencyManager>.Instance.FreeClearFire(() => {
					ObjectiveController.Main.ClearFireAndPlayOn(SingletonMonoBehaviour<GameParameters>.Instance.GetFloatValue(GameParameters.Key.FreeAmountForClearFire));
					TogglePanel();
				});
			}
		}
		else
		{
			if(limitType == LimitType.Moves)
			{
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Moves Popup - Watch Ads Failed", "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance);
				// The message popup gets no callback, so this panel stays shown and the player can
				// still pay or give up.
				GenericPopup.ShowMessage("SORRY", "Free moves are currently unavailable. Please come back later.", null, false);
			}
			else if(limitType == LimitType.Time)
			{
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Time Popup - Watch Ads Failed", "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance);
				GenericPopup.ShowMessage("SORRY", "Free time is currently unavailable. Please come back later.", null, false);
			}
			else if(limitType == LimitType.Fire)
			{
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Too Much Fire Popup - Watch Ads Failed", "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance);
				GenericPopup.ShowMessage("SORRY", "Free fire clearing is currently unavailable. Please come back later.", null, false);
			}
		}
	}

	/// <summary>
	/// Gives up on continuing. It logs which popup was closed, ends the game through
	/// ObjectiveController.Main, then hides the panel, without waiting on any callback.
	/// </summary>
	void EndGame()
	{
		if(limitType == LimitType.Moves)
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Moves Popup - Done Clicked", "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance);
		}
		else if(limitType == LimitType.Time)
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Time Popup - Done Clicked", "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance);
		}
		else if(limitType == LimitType.Fire)
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Too Much Fire Popup - Done Clicked", "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level, "Coins = " + SingletonMonoBehaviour<CurrencyManager>.Instance.Balance);
		}
		ObjectiveController.Main.EndGame();
		TogglePanel();
	}
	
	/// <summary>
	/// Dismissing the popup counts as giving up and runs the same EndGame path as the Done button.
	/// </summary>
	void OnPopupDismissed() {
		EndGame();
	}
}
