/*
 * Plays a timed reward reveal for a power-up crate, a coin reward or a plain loot-available
 * notice, and then grants the reward. A Show method stores the reward kind and amount in fields
 * and starts AnimationSequence, which waits in stages before showing the crate, the item or the
 * coins. SkipAnimation can cut in at any stage: it sets flags that end the coroutine at its next
 * check and grants the reward itself. Power-up grants go through SaveData with OnAddPowerUp as the
 * callback.
 */
using UnityEngine;
using System.Collections;

public class LootPanel : MonoBehaviour
{
	private enum RewardType { None, Loot, Coins }
	
	public Animator animator;
	public UISprite itemSprite;
	public GameObject lootCoinPrefab;
	
	public string[] iconSprites;
	
	public UILabel lootAvailableLabel;
	
	public UISpriteAnimation powerUpAnimationBackground;
	public UISprite powerUpAnimationBubble;
	public UILabel powerUpAnimationCount;
	
	/// <summary>
	/// showing gates SkipAnimation until a Show call; animationDone stops it once the reward is
	/// granted; skipAnimation is polled by every wait loop in the coroutine.
	/// </summary>
	private bool showing = false;
	private bool animationDone = false;
	private bool skipAnimation = false;
	
	private RewardType rewardType = RewardType.None;
	private PowerUps.Type type;
	private int rewardAmount;
	
	public void ShowLootReward(PowerUps.Type type, int powerUpAmount = 1)
	{
		this.type = type;
		this.rewardAmount = powerUpAmount;
		showing = true;
		rewardType = RewardType.Loot;
		
		StartCoroutine(AnimationSequence());
	}
	
	public void ShowCoinReward(int coinAmount)
	{
		this.rewardAmount = coinAmount;
		showing = true;
		rewardType = RewardType.Coins;
		
		StartCoroutine(AnimationSequence());
	}
	
	public void ShowLootAvailable()
	{
		showing = true;
		rewardType = RewardType.None;
		
		StartCoroutine(AnimationSequence());
	}
	
	public void HidePanel()
	{
		NGUITools.SetActive(animator.gameObject, false);
	}
	
	private IEnumerator AnimationSequence()
	{	
		// Each wait counts down by Time.deltaTime once per end of frame, so at 60 fps this 2
		// second wait runs about 120 frames and a skip is seen within one frame.
		float time = 2;
		while ( time > 0 )
		{
			yield return new WaitForEndOfFrame();
			time -= Time.deltaTime;
			
			if ( skipAnimation )
				yield break;
		}
		
		if ( rewardType == RewardType.Loot )
		{	
			NGUITools.SetActive(animator.gameObject, true);
			AudioController.Main.PlaySound("crate", false);
			
			time = 1.5f;
			while ( time > 0 )
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
				
				if ( skipAnimation )
					yield break;
			}
			
			NGUITools.SetActive(itemSprite.gameObject, true);
			
			time = 1.3f;
			while ( time > 0 )
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
				
				if ( skipAnimation )
					yield break;
			}
			
			// The flag is set before granting, so a later SkipAnimation call returns instead of
			// granting a second time.
			animationDone = true;
			SaveData.AddPowerUpInventory(type, rewardAmount, OnAddPowerUp);
		} else if ( rewardType == RewardType.Coins )
		{
			NGUITools.SetActive(animator.gameObject, true);
			AudioController.Main.PlaySound("crate", false);
			
			time = 1;
			while ( time > 0 )
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
				
				if ( skipAnimation )
					yield break;
			}
			
			ShowCoins();
			animationDone = true;
			
			CurrencyManager.Instance.AwardCoins(rewardAmount);
		} else
		{
			NGUITools.SetActive(lootAvailableLabel.gameObject, true);
			animationDone = true;
		}
	}
	
	public void SkipAnimation()
	{
		if ( !showing || animationDone )
			return;
		
		if ( rewardType == RewardType.Loot )
		{
			// Setting skipAnimation makes the coroutine exit at its next check without granting,
			// which leaves this branch as the only grant.
			skipAnimation = true;
			animationDone = true;
		
			NGUITools.SetActive(animator.gameObject, false);
			NGUITools.SetActive(itemSprite.gameObject, true);
			
			SaveData.AddPowerUpInventory(type, rewardAmount, OnAddPowerUp);
		} else if ( rewardType == RewardType.Coins )
		{
			skipAnimation = true;
			animationDone = true;
			
			NGUITools.SetActive(animator.gameObject, false);
			ShowCoins();
			
			CurrencyManager.Instance.AwardCoins(rewardAmount);
		} else
		{
			NGUITools.SetActive(lootAvailableLabel.gameObject, true);
		}
	}
	
	private void OnAddPowerUp(bool added)
	{
		if ( added )
			StartCoroutine(AnimateReceive());
		else
			AnimateDrop();
	}
	
	private IEnumerator AnimateReceive()
	{
		// The count is read after the grant, so the label first shows the old value: with 5 held
		// after adding 2, it shows 3, then 5 as the bubble grows.
		int count = SaveData.GetPowerUpInventory(PowerUps.TypeToID(type));
		powerUpAnimationCount.text = (count - rewardAmount).ToString();
		powerUpAnimationBackground.namePrefix = "btn_pu_" + PowerUps.GetPowerUpColor(type);
		
		TweenAlpha.Begin(powerUpAnimationBackground.gameObject, 0.25f, 1);
		TweenAlpha.Begin(powerUpAnimationBubble.gameObject, 0.25f, 1);
		TweenAlpha.Begin(powerUpAnimationCount.gameObject, 0.25f, 1);
		
		yield return new WaitForSeconds(0.75f);
		
		// Bubble and count double in x and y over 0.25s, then the second pair of tweens halves the
		// scale reached by then, bringing them back toward their starting size.
		TweenScale.Begin(powerUpAnimationBubble.gameObject, 0.25f, new Vector3(powerUpAnimationBubble.transform.localScale.x * 2, powerUpAnimationBubble.transform.localScale.y * 2, powerUpAnimationBubble.transform.localScale.z));
		TweenScale.Begin(powerUpAnimationCount.gameObject, 0.25f, new Vector3(powerUpAnimationCount.transform.localScale.x * 2, powerUpAnimationCount.transform.localScale.y * 2, powerUpAnimationCount.transform.localScale.z));
		
		powerUpAnimationCount.text = count.ToString();
		
		yield return new WaitForSeconds(0.25f);
		
		TweenScale.Begin(powerUpAnimationBubble.gameObject, 0.25f, new Vector3(powerUpAnimationBubble.transform.localScale.x * 0.5f, powerUpAnimationBubble.transform.localScale.y * 0.5f, powerUpAnimationBubble.transform.localScale.z));
		TweenScale.Begin(powerUpAnimationCount.gameObject, 0.25f, new Vector3(powerUpAnimationCount.transform.localScale.x * 0.5f, powerUpAnimationCount.transform.localScale.y * 0.5f, powerUpAnimationCount.transform.localScale.z));
	}
	
	private void AnimateDrop()
	{
		// A 0.025s ping-pong tween swings the sprite 5 units to either side of its current x,
		// while a 2s alpha tween fades it out.
		TweenPosition shake = UITweener.Begin<TweenPosition>(itemSprite.gameObject, 0.025f);
		shake.from = new Vector3(itemSprite.transform.localPosition.x - 5, itemSprite.transform.localPosition.y, itemSprite.transform.localPosition.z);
		shake.to = new Vector3(itemSprite.transform.localPosition.x + 5, itemSprite.transform.localPosition.y, itemSprite.transform.localPosition.z);
		shake.style = UITweener.Style.PingPong;
		
		TweenAlpha.Begin(itemSprite.gameObject, 2, 0);
	}
	
	private void ShowCoins()
	{	
		// Coins are spread evenly round a circle, so 4 coins start at 0, 90, 180 and 270 degrees.
		// With an amount of zero the division gives infinity, but the loop spawns nothing.
		float angle = 360f/ rewardAmount;
		
		for ( int i=0; i<rewardAmount; ++i )
		{
			GameObject coin = NGUITools.AddChild(this.gameObject, lootCoinPrefab);
			coin.GetComponent<LootCoinAnimation>().startAngle = angle*i;
		}
	}
}
