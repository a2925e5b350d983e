/*
 * Shows the level intro panel for a puzzle card. Setup puts the level name in the title and lets
 * UpdateSticker replace title and sticker art by objective. It then slides the panel in, locks
 * play through ObjectiveController and dismisses the panel after 3.5 seconds. Dismiss slides the
 * panel back, releases the lock and starts play logging for the current level, guarded so it runs
 * once per component. UpdateSprite fills the need icons from the card's objectives, picking
 * sprites and animation states by objective type, and for boss objectives by scanning the board.
 */
using UnityEngine;
using System.Collections;

public class CrisisPanel : MonoBehaviour 
{
	public UILabel titleLabel;
	public UITexture sticker;
	public SpriteRenderer artTexture;
	public Animator artAnimator;
	public UILabel descriptionLabel;
	public UILabel needLabel;
	public UILabel needObjectiveLabel;
	public UILabel movesLabel;
	public SpriteRenderer needIcon;
	public Animator iconAnimator;
	public UILabel limitLabel;
	public SpriteRenderer needIcon2;
	public Animator iconAnimator2;
	public SpriteRenderer needIcon3;
	public Animator iconAnimator3;
	/// <summary>
	/// Paired by index with iconAnimators; UpdateSprite writes both at the same index, so
	/// iconAnimators must be at least as long as this array.
	/// </summary>
	public SpriteRenderer[] needIcons;
	public Animator[] iconAnimators;
	public SpriteRenderer priorityIcon;
	public UILabel priorityLabel;

	public TweenPosition slideOut;
	public TweenPosition slideReturn;

	/// <summary>
	/// Set by the first Dismiss so the slide back, unlock and play logging happen once.
	/// </summary>
	private bool dismissed = false;

	public Sprite ammoSprite;
	public Sprite foodSprite;
	public Sprite gasSprite;
	public Sprite armorSprite;
	public Sprite waterSprite;
	public Sprite woodSprite;
	public Sprite survivorSprite;
	public Sprite starSprite;
	public Sprite brushSprite;
	public Sprite cacheSprite;
	public Sprite zombieSprite;
	public Sprite fireSprite;
	public Sprite brickSprite;
	public Sprite fenceSprite;
	public Sprite crateSprite;
	public Sprite vaultSprite;
	public Sprite iceSprite;

	public void Setup(PuzzleCard card)
	{
		// Fallback title; UpdateSticker overwrites it whenever one of its branches matches.
		titleLabel.text = card.levelName;

		UpdateSticker(card);

		Activate();
		StartCoroutine(TimedDismiss());
	}

	/// <summary>
	/// Resources.Load runs on every access of these sprite properties; nothing is cached.
	/// </summary>
	public Sprite BossSprite
	{
		get 
		{
			return Resources.Load<Sprite>("Art/boss_zombie0");
		}
	}

	public Sprite MiniBossSprite
	{
		get 
		{
			return Resources.Load<Sprite>("Art/miniboss_idle0");
		}
	}

	public Sprite FireBossSprite
	{
		get 
		{
			return Resources.Load<Sprite>("Art/wound zombie_0");
		}
	}

	/// <summary>
	/// Checks run in a fixed priority: boss, then a positive time limit, gem, clear, score, kill,
	/// survive, cache. The first match sets both title and sticker texture, so a card with both a
	/// boss and a time limit gets the boss sticker. If nothing matches, the level name and the
	/// previous texture stay.
	/// </summary>
	private void UpdateSticker(PuzzleCard card)
	{
		if (card.ObjectiveMask[(int)PuzzleObjective.Type.Boss])
		{
			titleLabel.text = M3GameData.Main.stickerTitleBoss;
			sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtBoss, typeof(Texture2D)) as Texture2D;
		}
		else if (card.Objective_TimeLimit > 0)
		{
			titleLabel.text = M3GameData.Main.stickerTitleTime;
			sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtTime, typeof(Texture2D)) as Texture2D;
		}
		else if (card.ObjectiveMask[(int)PuzzleObjective.Type.Gem])
		{
			titleLabel.text = M3GameData.Main.stickerTitleScavenge;
			sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtScavenge, typeof(Texture2D)) as Texture2D;
		}
		else if (card.ObjectiveMask[(int)PuzzleObjective.Type.Clear])
		{
			// Clear subtypes also go by priority (slime, brick, fence, crate, vault, fire, ice); a
			// clear card with none of these set keeps the level name.
			if (card.ClearTypeMask[(int)PuzzleObjective.ClearType.Slime])
			{
				titleLabel.text = M3GameData.Main.stickerTitleClearSlime;
				sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtClearSlime, typeof(Texture2D)) as Texture2D;
			}
			else if (card.ClearTypeMask[(int)PuzzleObjective.ClearType.Brick])
			{
				titleLabel.text = M3GameData.Main.stickerTitleClearBrick;
				sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtClearBrick, typeof(Texture2D)) as Texture2D;
			}
			else if (card.ClearTypeMask[(int)PuzzleObjective.ClearType.Fence])
			{
				titleLabel.text = M3GameData.Main.stickerTitleClearFence;
				sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtClearFence, typeof(Texture2D)) as Texture2D;
			}
			else if (card.ClearTypeMask[(int)PuzzleObjective.ClearType.Crate])
			{
				titleLabel.text = M3GameData.Main.stickerTitleClearCrate;
				sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtClearCrate, typeof(Texture2D)) as Texture2D;
			}
			else if (card.ClearTypeMask[(int)PuzzleObjective.ClearType.Vault])
			{
				titleLabel.text = M3GameData.Main.stickerTitleClearVault;
				sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtClearVault, typeof(Texture2D)) as Texture2D;
			}
			else if (card.ClearTypeMask[(int)PuzzleObjective.ClearType.Fire])
			{
				titleLabel.text = M3GameData.Main.stickerTitleClearFire;
				sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtClearFire, typeof(Texture2D)) as Texture2D;
			}
			else if (card.ClearTypeMask[(int)PuzzleObjective.ClearType.Ice])
			{
				titleLabel.text = M3GameData.Main.stickerTitleClearIce;
				sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtClearIce, typeof(Texture2D)) as Texture2D;
			}
		}
		else if (card.ObjectiveMask[(int)PuzzleObjective.Type.Score])
		{
			titleLabel.text = M3GameData.Main.stickerTitleScore;
			sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtScore, typeof(Texture2D)) as Texture2D;
		}
		else if (card.ObjectiveMask[(int)PuzzleObjective.Type.Kill])
		{
			titleLabel.text = M3GameData.Main.stickerTitleKill;
			sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtKill, typeof(Texture2D)) as Texture2D;
		}
		else if (card.ObjectiveMask[(int)PuzzleObjective.Type.Survive])
		{
			titleLabel.text = M3GameData.Main.stickerTitleRescue;
			sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtRescue, typeof(Texture2D)) as Texture2D;
		}
		else if (card.ObjectiveMask[(int)PuzzleObjective.Type.Cache])
		{
			titleLabel.text = M3GameData.Main.stickerTitleProtect;
			sticker.mainTexture = Resources.Load(M3GameData.Main.stickerArtProtect, typeof(Texture2D)) as Texture2D;
		}
	}

	private void UpdateSprite(PuzzleCard card)
	{
		// Fills only as many icons as both arrays allow: with three icons and two objectives,
		// icons 0 and 1 are set and icon 2 is left as it was.
		for (int i=0; i<needIcons.Length && i<card.objectives.Length; i++)
		{
			PuzzleObjective objective = card.objectives[i];
			NGUITools.SetActive(needIcons[i].gameObject, true);
			// Reset to the slot controller on every pass; only the boss branch swaps in another
			// controller.
			iconAnimators[i].runtimeAnimatorController = M3Slot.GetAnimationController("SlotAnimations");
			if (objective.type == PuzzleObjective.Type.Gem)
			{
				// Indexed by the gem type's integer value, so this order must match that enum's
				// order.
				Sprite[] gemSprites = new Sprite[] { ammoSprite, foodSprite, gasSprite, armorSprite, waterSprite, woodSprite };
				needIcons[i].sprite = gemSprites[(int)objective.gemType];
				iconAnimators[i].Play(objective.gemType.ToString().ToLower());
			}
			else if (objective.type == PuzzleObjective.Type.Ingredient)
			{
				needIcons[i].sprite = survivorSprite;
				iconAnimators[i].Play("survivor");
			}
			else if (objective.type == PuzzleObjective.Type.Kill)
			{
				needIcons[i].sprite = zombieSprite;
				iconAnimators[i].Play("zombie");
			}
			else if (objective.type == PuzzleObjective.Type.Score)
			{
				needIcons[i].sprite = starSprite;
				iconAnimators[i].Play("star");
			}
			else if (objective.type == PuzzleObjective.Type.Clear)
			{
				if (objective.clearType == PuzzleObjective.ClearType.Slime)
				{
					needIcons[i].sprite = brushSprite;
					iconAnimators[i].Play("brush_1");
				}
				else if (objective.clearType == PuzzleObjective.ClearType.Brick)
				{
					needIcons[i].sprite = brushSprite;
					iconAnimators[i].Play("debris");
				}
				else if (objective.clearType == PuzzleObjective.ClearType.Fence)
				{
					needIcons[i].sprite = brushSprite;
					iconAnimators[i].Play("fence");
				}
				else if (objective.clearType == PuzzleObjective.ClearType.Crate)
				{
					needIcons[i].sprite = brushSprite;
					iconAnimators[i].Play("crate_pristine");
				}
				else if (objective.clearType == PuzzleObjective.ClearType.Vault)
				{
					needIcons[i].sprite = brushSprite;
					iconAnimators[i].Play("vault");
				}
				else if (objective.clearType == PuzzleObjective.ClearType.Fire)
				{
					needIcons[i].sprite = fireSprite;
					iconAnimators[i].Play("fire");
				}
				else if (objective.clearType == PuzzleObjective.ClearType.Ice)
				{
					needIcons[i].sprite = iceSprite;
					iconAnimators[i].Play("frost");
				}
			}
			else if (objective.type == PuzzleObjective.Type.Cache)
			{
				needIcons[i].sprite = cacheSprite;
				iconAnimators[i].Play("cache");
			}
			else if (objective.type == PuzzleObjective.Type.Survive)
			{
				needIcons[i].sprite = survivorSprite;
				// Survive objectives also relabel the objective line and show the goal count in
				// the limit label.
				needObjectiveLabel.text = "PROTECT:";
				limitLabel.text = objective.goal.ToString();
				iconAnimators[i].Play("scientist");
			}
			else if (objective.type == PuzzleObjective.Type.Boss)
			{
				bool bossFound = false;
				bool miniBossFound = false;
				bool drakeFound = false;
				// Scans every boss slot on the board to learn which boss kinds are present.
				foreach (M3Slot slot in M3Board.Main.Slots)
				{
					if (slot.IsBoss)
					{
						if (slot.AssociatedBossSlot.BossType == M3Slot.BossEnemyType.Tank)
							bossFound = true;
						else if (slot.AssociatedBossSlot.BossType == M3Slot.BossEnemyType.Icy)
							miniBossFound = true;
						else if (slot.AssociatedBossSlot.BossType == M3Slot.BossEnemyType.Drake)
							drakeFound = true;
					}
				}
				// Art priority is Drake, then Tank, then Icy; with no boss found on the board, the
				// Tank art is used.
				if (drakeFound)
				{
					needIcons[i].sprite = FireBossSprite;
					iconAnimators[i].runtimeAnimatorController = M3Slot.GetAnimationController("FirebossAnimations");
					iconAnimators[i].Play("fireboss_zombie");
				}
				else if (bossFound)
				{
					needIcons[i].sprite = BossSprite;
					iconAnimators[i].runtimeAnimatorController = M3Slot.GetAnimationController("BossAnimations");
					iconAnimators[i].Play("boss_zombie");
				}
				else if (miniBossFound)
				{
					needIcons[i].sprite = MiniBossSprite;
					iconAnimators[i].runtimeAnimatorController = M3Slot.GetAnimationController("MinibossAnimations");
					iconAnimators[i].Play("miniboss_zombie");
				}
				else
				{
					needIcons[i].sprite = BossSprite;
					iconAnimators[i].runtimeAnimatorController = M3Slot.GetAnimationController("BossAnimations");
					iconAnimators[i].Play("boss_zombie");
				}
			}
		}

		// A time-limited card relabels the moves line; otherwise movesLabel keeps its text.
		if (card.Objective_TimeLimit > 0)
		{
			movesLabel.text = "TIME LIMIT:";
		}
	}

	private void Activate()
	{	
		slideOut.enabled = true;
		slideOut.Reset();
		slideOut.Play(true);
		// Holds player actions until Dismiss clears the lock.
		ObjectiveController.Main.ActionLock = true;
	}

	private void Dismiss()
	{
		if (!dismissed)
		{
			dismissed = true;
			slideReturn.enabled = true;
			slideReturn.Reset();
			slideReturn.Play(true);
			ObjectiveController.Main.ActionLock = false;

			// Play logging for the current level starts when the panel leaves, not when it
			// appears.
			SingletonMonoBehaviour<LoggingManager>.Instance.StartPlay(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData);
		}
	}

	private IEnumerator TimedDismiss()
	{
		// Auto-dismiss after 3.5 seconds; the flag check skips it if Dismiss already ran.
		yield return new WaitForSeconds(3.5f);
		if (!dismissed)
		{
			Dismiss();
		}
	}

	private void OnSlideOut(UITweener obj)
	{
	}

	private void OnSlideReturn(UITweener obj)
	{
		
	}
}
