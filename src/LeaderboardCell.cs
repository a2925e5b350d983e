/*
 * Fills one leaderboard row with rank, score, name and picture for the player or a friend found by
 * id, and handles the gift button for friends. The picture and name arrive later through
 * callbacks, which are removed when the row is destroyed.
 */
using UnityEngine;

public class LeaderboardCell : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel rankLabel;
	public UILabel scoreLabel;
	
	public UITexture avatarTexture;
	
	public UISprite giftButton;
	
	private const string giftSprite = "icon_present";
	private const string doneSprite = "icon_checkmark";
	
	private FacebookUser facebookUser;
	
	/// <summary>
	/// Checks the current user first, and then the friends list for the first matching id. The gift
	/// button is hidden for the player's own row and shown for a friend's row. When no id matches,
	/// it returns null and leaves the labels unset.
	/// </summary>
	public FacebookUser Populate(int rank, int score, string facebookId)
	{
		if (SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser.Id == facebookId) {
			facebookUser = SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser;
			NGUITools.SetActive(giftButton.gameObject, false);
		} else {
			foreach (FacebookUser friend in SingletonMonoBehaviour<FacebookManager>.Instance.Friends) {
				if (friend.Id == facebookId) {
					facebookUser = friend;
					NGUITools.SetActive(giftButton.gameObject, true);
					break;
				}
			}
		}

		// If leaderboard not initialized correctly
		if (facebookUser == null)
			return null;
		
		facebookUser.LoadPicture(LoadedPicture);
		facebookUser.LoadDetails(LoadedDetails);
		rankLabel.text = rank.ToString();
		scoreLabel.text = score.ToString();
		// Names the row's GameObject after its rank, for example "3".
		name = rank.ToString();
		
		if (facebookUser != SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser)
		{
			// The checkmark sprite marks a gift that has already been sent.
			giftButton.spriteName = SaveData.HasGifted(facebookUser) ? doneSprite : giftSprite;
		}

		return facebookUser;
	}
	
	/// <summary>
	/// Removes both handlers, so the user object no longer calls back into a destroyed row.
	/// </summary>
	private void OnDestroy()
	{
		if (facebookUser == null)
			return;
		
		facebookUser.RemoveCallback(LoadedPicture);
		facebookUser.RemoveCallback(LoadedDetails);
	}
	
	private void LoadedPicture(Texture2D picture)
	{
		avatarTexture.mainTexture = picture;
	}
	
	private void LoadedDetails(FacebookUser user)
	{
		nameLabel.text = user.FirstName;
	}
	
	/// <summary>
	/// The sprite doubles as the sent flag. It is switched to the checkmark before the gift is
	/// sent, so a repeated click returns early.
	/// </summary>
	void OnClickGift()
	{
		if (giftButton.spriteName == doneSprite)
			return;
		
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Leaderboard Panel - Gift Clicked", new string[]{"Friend's Rank = " + rankLabel.text, "Friend's Score = " + scoreLabel.text});
		
		giftButton.spriteName = doneSprite;
		
		SaveData.SendGift(facebookUser);
	}
}
