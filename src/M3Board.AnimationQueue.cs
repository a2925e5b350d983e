/*
 * Records board changes as SlotAnimation entries in a first-in, first-out queue and plays them one
 * at a time. Producer methods such as SwapSlots, ClearSlots and CollapseSlots fill in an entry and
 * append it through EnqueueAnimation. TriggerNextSlotAnimation reads the head entry, dispatches it
 * by type to a Perform method, then removes it. Perform methods start tweens and raise
 * animationWaitCounter, and their finish coroutines lower it again; IsReadyToAnimate and
 * ShouldWaitForAnimations read that counter. Separate helpers turn basic slots into crucibles or
 * gold slots and gather special slots into delayedDetonationSlots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public partial class M3Board : MonoBehaviour
{
    /// <summary>
    /// Coroutine that scans the board in row order. Basic slots become crucible candidates, and
    /// active special slots other than VIP and Protector go straight into delayedDetonationSlots.
    /// It then converts up to numBonusTiles random candidates into crucibles, waiting
    /// CRUCIBLE_SPAWN_DELAY after each one. If at least one was made, it waits a further
    /// CRUCIBLE_ANIMATION_PAUSE at the end.
    /// </summary>
    private IEnumerator CreateCrucibles(int numBonusTiles)
    {
		BetterList<M3Slot> eligibleSlots = new BetterList<M3Slot>();

		M3Slot[] sortedSlots = GetSlotsSortedByPosition();
		for (int y = 0; y < (int)boardDimensions.y; y++)
		{
			for (int x = 0; x < (int)boardDimensions.x; x++)
			{
				// Treats sortedSlots as row-major with boardDimensions.x slots per row. For
				// example, with width 8, x=3 and y=2 give index 2*8+3 = 19. The array must hold at
				// least width*height entries.
				int index = y*(int)boardDimensions.x + x;
				if (sortedSlots[index].Type == M3Slot.SlotType.Basic)
				{
					eligibleSlots.Add(sortedSlots[index]);
				}
				else if (sortedSlots[index].Type == M3Slot.SlotType.Special &&
						 sortedSlots[index].SpecialType != M3Slot.SpecialSlotType.VIP &&
						 sortedSlots[index].SpecialType != M3Slot.SpecialSlotType.Protector &&
						 sortedSlots[index].Active)
				{
					delayedDetonationSlots.Add(sortedSlots[index]);
				}
			}
		}

		int cruciblesCreated = 0;
		for (int i = 0; i < numBonusTiles; i++)
		{
			// When candidates run out before numBonusTiles is reached, the loop stops early, so
			// fewer crucibles than requested are made.
			if (eligibleSlots.size == 0)
	        {
				// reach empty slot limit
				ObjectiveController.Main.PulseMovesZero();
				break;
			}

			// The integer overload of Random.Range excludes its upper bound, so any index from 0
			// to size-1 can be picked.
			M3Slot slot = eligibleSlots[UnityEngine.Random.Range(0, eligibleSlots.size)];
			slot.Type = M3Slot.SlotType.Special;
			slot.SpecialType = M3Slot.SpecialSlotType.Crucible;
	        slot.SetDetonationType(M3Slot.SpecialSlotType.Crucible);
			slot.suppressScore = true;
			// Random.Range(0,99) yields 0..98, and 50 of those 99 values are even, so slightly
			// more than half of the crucibles are turned 180 degrees about Y.
			if (UnityEngine.Random.Range(0,99) % 2 == 0)
			{
				slot.transform.localRotation = Quaternion.Euler(new Vector3(0,180,0));
			}

			// Scales the new crucible down from twice size to the normal slot scale over one
			// second.
			TweenScale scaleTween = UITweener.Begin<TweenScale>(slot.gameObject, 1.0f);
			scaleTween.method = UITweener.Method.EaseInOut;
			scaleTween.delay = 0.0f;
			scaleTween.from = new Vector3(2.0f, 2.0f, 1.0f);
			scaleTween.to = M3Slot.SLOT_SCALE;
			scaleTween.style = UITweener.Style.Once;

			delayedDetonationSlots.Add(slot);
			// Removing the slot keeps it from being converted twice by a later pick.
			eligibleSlots.Remove(slot);

			if (ObjectiveController.Main != null)
			{
				ObjectiveController.Main.PulseMovesLeft(true);
			}
			AudioController.Main.PlaySound("zombie_pop");
			yield return new WaitForSeconds(CRUCIBLE_SPAWN_DELAY);
			// Counted only after the spawn delay has elapsed, so the final pause depends on at
			// least one full iteration having run.
			cruciblesCreated++;
		}

		if (cruciblesCreated > 0)
		{
			yield return new WaitForSeconds(CRUCIBLE_ANIMATION_PAUSE);
		}
	}

	/// <summary>
	/// Finds the first active special slot in row order that is not a Protector. It adds that slot
	/// to delayedDetonationSlots and returns true, or returns false if none exists. Each call adds
	/// at most one slot.
	/// </summary>
	private bool ActivateCascadeGems()
	{
		M3Slot[] sortedSlots = GetSlotsSortedByPosition();
		for (int y = 0; y < (int)boardDimensions.y; y++)
		{
			for (int x = 0; x < (int)boardDimensions.x; x++)
			{
				int index = y*(int)boardDimensions.x + x;
				if (sortedSlots[index].Type == M3Slot.SlotType.Special && 
					sortedSlots[index].SpecialType != M3Slot.SpecialSlotType.Protector &&
						 sortedSlots[index].Active)
				{
					delayedDetonationSlots.Add(sortedSlots[index]);
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Turns every basic slot of the given colour into a Gold special slot. The gold slot gets a
	/// random horizontal or vertical shape, and its detonation shape is set to match. Separately,
	/// any coloured slot whose BasicType matches is unsuppressed and queued in
	/// delayedDetonationSlots.
	/// </summary>
	private void OverloadAndDetonateBasicSlots(M3Slot.BasicSlotType basicSlotType)
	{
		for (int slotIdx = 0; slotIdx < slots.Length; slotIdx++)
		{
			if (slots[slotIdx].Type == M3Slot.SlotType.Basic && slots[slotIdx].BasicType == basicSlotType)
			{
				slots[slotIdx].Type = M3Slot.SlotType.Special;
				slots[slotIdx].SpecialType = M3Slot.SpecialSlotType.Gold;
				// Random.Range(0, 2) returns 0 or 1, giving an even chance of Horizontal or
				// Vertical.
				slots[slotIdx].GoldType = UnityEngine.Random.Range(0, 2) == 1 ? M3Slot.Shape.Horizontal : M3Slot.Shape.Vertical;
				slots[slotIdx].DetonationShape = slots[slotIdx].GoldType;
				slots[slotIdx].suppressed = false;
			}

			if (slots[slotIdx].Coloured && slots[slotIdx].BasicType == basicSlotType)
			{
				slots[slotIdx].suppressed = false;
				delayedDetonationSlots.Add(slots[slotIdx]);
			}
		}
	}

	/// <summary>
	/// True while any animation is queued, any tween is still counted, the other queue holds
	/// anything, or minTurnDelay is set.
	/// </summary>
	public bool ShouldWaitForAnimations()
	{
		return mAnimationQueue.size > 0 || animationWaitCounter > 0 || queue.size > 0 || minTurnDelay;
	}

	private bool CheckForValidSwap(M3Slot targetSlot, M3Slot adjacentSlot)
	{
		return CheckForSlotInteraction(targetSlot, adjacentSlot);
	}

	/// <summary>
	/// The checks run in order and the first one that applies decides. Null or inactive slots are
	/// rejected. Two interactable slots are accepted. Otherwise an Ice or Prison attachment on
	/// either slot rejects the pair. Beyond that, only a Fire conflict slot paired with a coloured
	/// Water slot, in either order, is accepted.
	/// </summary>
	private bool CheckForSlotInteraction(M3Slot targetSlot, M3Slot otherSlot)
	{
		if (targetSlot == null || otherSlot == null)
		{
			return false;
		}

		if (!targetSlot.Active || !otherSlot.Active)
		{
			// cannot swap inactive slots
			return false;
		}

		if (targetSlot.Interactable && otherSlot.Interactable)
		{
			return true;
		}

		if (BoardOverlayer.Main.HasJointTile(targetSlot, AttachTile.Type.Ice, AttachTile.Type.Prison) ||
			BoardOverlayer.Main.HasJointTile(otherSlot, AttachTile.Type.Ice, AttachTile.Type.Prison))
		{
			return false;
		}

		if (targetSlot.Type == M3Slot.SlotType.Conflict && targetSlot.ConflictType == M3Slot.ConflictSlotType.Fire &&
			otherSlot.Coloured && otherSlot.BasicType == M3Slot.BasicSlotType.Water)
		{
			return true;
		}

		if (otherSlot.Type == M3Slot.SlotType.Conflict && otherSlot.ConflictType == M3Slot.ConflictSlotType.Fire &&
			targetSlot.Coloured && targetSlot.BasicType == M3Slot.BasicSlotType.Water)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Only queues the swap, so positions change when the queue reaches it. The sound plays
	/// immediately, at enqueue time: the Super sound if either slot is a Super special, otherwise
	/// the normal move sound.
	/// </summary>
	private void SwapSlots(M3Slot targetSlot, M3Slot adjacentSlot, bool isFastSwap = false)
	{
		SlotAnimation swapAnimation = new SlotAnimation();
		swapAnimation.type = SlotAnimation.Type.Swap;
		swapAnimation.slots = new M3Slot[2];
		swapAnimation.slots[0] = targetSlot;
		swapAnimation.slots[1] = adjacentSlot;
		swapAnimation.isFastSwap = isFastSwap;
		EnqueueAnimation(swapAnimation);

		if ((targetSlot.Type == M3Slot.SlotType.Special && targetSlot.SpecialType == M3Slot.SpecialSlotType.Super) ||
			(adjacentSlot.Type == M3Slot.SlotType.Special && adjacentSlot.SpecialType == M3Slot.SpecialSlotType.Super))
		{
			AudioController.Main.PlaySound("match5_matched");
		}
		else
		{
			AudioController.Main.PlaySound("tile_move");
		}
	}

	private void MoveIntoSlot(M3Slot targetSlot, M3Slot adjacentSlot)
	{
		SlotAnimation swapAnimation = new SlotAnimation();
		swapAnimation.type = SlotAnimation.Type.MoveInto;
		swapAnimation.slots = new M3Slot[2];
		swapAnimation.slots[0] = targetSlot;
		swapAnimation.slots[1] = adjacentSlot;
		EnqueueAnimation(swapAnimation);
	}

	/// <summary>
	/// Copies the list into a fresh array, so later edits to clearSlots do not change the queued
	/// animation. An empty clearingAnimation or clearingSound means PerformClearAnimation skips
	/// that effect. The Radiating type needs a non-null clearOriginSlot, because distances are
	/// measured from it.
	/// </summary>
	private void ClearSlots(BetterList<M3Slot> clearSlots, SlotAnimation.ClearType clearType = SlotAnimation.ClearType.Instant, M3Slot clearOriginSlot = null, string clearingAnimation = "", string clearingSound = "")
	{
		SlotAnimation clearAnimation = new SlotAnimation();
		clearAnimation.type = SlotAnimation.Type.Clear;
		clearAnimation.clearType = clearType;
		clearAnimation.clearOriginSlot = clearOriginSlot;
		clearAnimation.slots = new M3Slot[clearSlots.size];
		clearAnimation.clearingAnimation = clearingAnimation;
		clearAnimation.clearingSound = clearingSound;
		for (int clearIdx = 0; clearIdx < clearSlots.size; clearIdx++)
		{
			clearAnimation.slots[clearIdx] = clearSlots[clearIdx];
		}
		EnqueueAnimation(clearAnimation);
	}

	private void ClearSlot(M3Slot slot)
	{
		BetterList<M3Slot> clearSlots = new BetterList<M3Slot>();
		clearSlots.Add(slot);
		ClearSlots(clearSlots, M3Board.SlotAnimation.ClearType.Instant);
	}

	/// <summary>
	/// Checks the four neighbours in the order up, down, left, right. Null neighbours are skipped,
	/// and results keep that order.
	/// </summary>
	private BetterList<M3Slot> AdjacentConflicts(M3Slot slot)
	{
		BetterList<M3Slot> conflictSlots = new BetterList<M3Slot>();

		M3Slot[] adjacentSlots = new M3Slot[]{FindAdjacentSlot(slot, Vector2.up), FindAdjacentSlot(slot, -Vector2.up),
											  FindAdjacentSlot(slot, -Vector2.right), FindAdjacentSlot(slot, Vector2.right)};

		if (adjacentSlots[0] != null && adjacentSlots[0].Type == M3Slot.SlotType.Conflict)
		{
			conflictSlots.Add(adjacentSlots[0]);
		}
		
		if (adjacentSlots[1] != null && adjacentSlots[1].Type == M3Slot.SlotType.Conflict)
		{
			conflictSlots.Add(adjacentSlots[1]);
		}
		
		if (adjacentSlots[2] != null && adjacentSlots[2].Type == M3Slot.SlotType.Conflict)
		{
			conflictSlots.Add(adjacentSlots[2]);
		}
		
		if (adjacentSlots[3] != null && adjacentSlots[3].Type == M3Slot.SlotType.Conflict)
		{
			conflictSlots.Add(adjacentSlots[3]);
		}

		return conflictSlots;
	}

	/// <summary>
	/// Same neighbour scan as AdjacentConflicts, but it keeps the neighbours whose IsBoss is true.
	/// </summary>
	private BetterList<M3Slot> AdjacentBossSlots(M3Slot slot)
	{
		BetterList<M3Slot> conflictSlots = new BetterList<M3Slot>();

		M3Slot[] adjacentSlots = new M3Slot[]{FindAdjacentSlot(slot, Vector2.up), FindAdjacentSlot(slot, -Vector2.up),
											  FindAdjacentSlot(slot, -Vector2.right), FindAdjacentSlot(slot, Vector2.right)};

		if (adjacentSlots[0] != null && adjacentSlots[0].IsBoss)
		{
			conflictSlots.Add(adjacentSlots[0]);
		}
		
		if (adjacentSlots[1] != null && adjacentSlots[1].IsBoss)
		{
			conflictSlots.Add(adjacentSlots[1]);
		}
		
		if (adjacentSlots[2] != null && adjacentSlots[2].IsBoss)
		{
			conflictSlots.Add(adjacentSlots[2]);
		}
		
		if (adjacentSlots[3] != null && adjacentSlots[3].IsBoss)
		{
			conflictSlots.Add(adjacentSlots[3]);
		}

		return conflictSlots;
	}

	/// <summary>
	/// Returns an empty list whenever BoardOverlayer.Main is null, because each neighbour check
	/// requires it.
	/// </summary>
	private BetterList<M3Slot> AdjacentIceSlots(M3Slot slot)
	{
		BetterList<M3Slot> iceSlots = new BetterList<M3Slot>();

		M3Slot[] adjacentSlots = new M3Slot[]{FindAdjacentSlot(slot, Vector2.up), FindAdjacentSlot(slot, -Vector2.up),
											  FindAdjacentSlot(slot, -Vector2.right), FindAdjacentSlot(slot, Vector2.right)};

		if (adjacentSlots[0] != null && BoardOverlayer.Main != null && BoardOverlayer.Main.HasJointTile(adjacentSlots[0], AttachTile.Type.Ice))
		{
			iceSlots.Add(adjacentSlots[0]);
		}

		if (adjacentSlots[1] != null && BoardOverlayer.Main != null && BoardOverlayer.Main.HasJointTile(adjacentSlots[1], AttachTile.Type.Ice))
		{
			iceSlots.Add(adjacentSlots[1]);
		}

		if (adjacentSlots[2] != null && BoardOverlayer.Main != null && BoardOverlayer.Main.HasJointTile(adjacentSlots[2], AttachTile.Type.Ice))
		{
			iceSlots.Add(adjacentSlots[2]);
		}

		if (adjacentSlots[3] != null && BoardOverlayer.Main != null && BoardOverlayer.Main.HasJointTile(adjacentSlots[3], AttachTile.Type.Ice))
		{
			iceSlots.Add(adjacentSlots[3]);
		}

		return iceSlots;
	}

	/// <summary>
	/// Pairs each slot with its path by index, so slots and positions must line up and every path
	/// must be non-empty. The pairs are sorted by the last point of each path, by y then x,
	/// ascending. For example, destinations (0,3), (2,5) and (1,5) sort as (0,3), (1,5), (2,5).
	/// </summary>
	private void CollapseSlots(BetterList<M3Slot> slots, BetterList<Vector3[]> positions, BetterList<M3Slot> igniteSlots)
	{
		SlotAnimation collapseAnimation = new SlotAnimation();
		collapseAnimation.type = SlotAnimation.Type.Collapse;
		collapseAnimation.slots = new M3Slot[slots.size];
		collapseAnimation.igniteSlots = igniteSlots;
		
		BetterList<CollapseAnimationInfo> collapseInfo = new BetterList<CollapseAnimationInfo>();
		for (int slotIdx = 0; slotIdx < slots.size; slotIdx++)
		{
			CollapseAnimationInfo info = new CollapseAnimationInfo();
			info.slot = slots[slotIdx];
			info.positions = positions[slotIdx];
			collapseInfo.Add(info);
		}

		collapseInfo.Sort(delegate(CollapseAnimationInfo x, CollapseAnimationInfo y)
		                  {
			                   Vector3 xDest = x.positions[x.positions.Length-1];
			                   Vector3 yDest = y.positions[y.positions.Length-1];
			                   
			                   if (xDest.y == yDest.y)
			                   {
				                  return xDest.x.CompareTo(yDest.x);   
			                   }
			                    return xDest.y.CompareTo(yDest.y);
		                  });
		
		// Rebuilds both arrays from the sorted pairs, so slots[i] still matches
		// collapsePositions[i].
		collapseAnimation.collapsePositions = new Vector3[slots.size][];
		for (int slotIdx = 0; slotIdx < slots.size; slotIdx++)
		{
			collapseAnimation.slots[slotIdx] = collapseInfo[slotIdx].slot;
			collapseAnimation.collapsePositions[slotIdx] = collapseInfo[slotIdx].positions;
		}
		EnqueueAnimation(collapseAnimation);
	}

	/// <summary>
	/// Runs at once rather than through the queue. It notifies the objective controller, then plays
	/// the death animation and sound.
	/// </summary>
	public void KillVIP(M3Slot slot)
	{
		ObjectiveController.Main.CheckSurvivorSlain();
		AnimateSlot(slot, "VIP_death");
		AudioController.Main.PlaySound("princess_death");
	}

	public void KillSurvivor(M3Slot slot)
	{
		AnimateSlot(slot, "survivor_death");
		AudioController.Main.PlaySound("survivor_eaten");
	}

	/// <summary>
	/// Queues the refresh and shows the no-moves banner immediately, before the refresh animation
	/// actually plays.
	/// </summary>
	private void RefreshSlots(BetterList<M3Slot> refreshSlots, bool invertRefresh = false)
	{
		SlotAnimation refreshAnimation = new SlotAnimation();
		refreshAnimation.type = SlotAnimation.Type.Refresh;
		refreshAnimation.slots = new M3Slot[refreshSlots.size];
		refreshAnimation.invertRefresh = invertRefresh;
		for (int slotIdx = 0; slotIdx < refreshSlots.size; slotIdx++)
		{
			refreshAnimation.slots[slotIdx] = refreshSlots[slotIdx];
		}
		EnqueueAnimation(refreshAnimation);
		
		if(ObjectiveController.Main != null)
		{
			ObjectiveController.Main.NoMovesBanner();
		}
	}

	/// <summary>
	/// When enable is false, nothing is queued. Instead, every queued Pulse whose slots all appear
	/// in pulseSlots is removed. For example, with pulseSlots {A,B,C}, a queued pulse on {A,B} is
	/// removed but one on {A,D} stays. Alpha tweens on the given slots are then stopped.
	/// </summary>
	private void PulseSlots(BetterList<M3Slot> pulseSlots, bool enable = true)
	{
		if (enable)
		{
			SlotAnimation pulseAnimation = new SlotAnimation();
			pulseAnimation.type = SlotAnimation.Type.Pulse;
			pulseAnimation.slots = new M3Slot[pulseSlots.size];
			for (int slotIdx = 0; slotIdx < pulseSlots.size; slotIdx++)
			{
				pulseAnimation.slots[slotIdx] = pulseSlots[slotIdx];
			}
			EnqueueAnimation(pulseAnimation);
		}
		else
		{
			// remove any previous pulse animations for this batch of slots
			for (int slotIdx = 0; slotIdx < mAnimationQueue.size; slotIdx++)
			{
				var anim = mAnimationQueue[slotIdx];
				if(anim != null && anim.type == SlotAnimation.Type.Pulse)
				{
					bool matchAll = true;
					for(int animSlotIdx = 0; animSlotIdx < anim.slots.Length; animSlotIdx++)
					{
						if(!pulseSlots.Contains(anim.slots[animSlotIdx]))
						{
							matchAll = false;
							break;
						}
					}

					if(matchAll)
					{
						mAnimationQueue.RemoveAt(slotIdx);
						// Stepping the index back after RemoveAt makes the next entry, which
						// shifted into this position, get checked too.
						slotIdx--;
					}
				}
			}

			// cancel any pulsing for all slots
			for (int slotIdx = 0; slotIdx < pulseSlots.size; slotIdx++)
			{
				pulseSlots[slotIdx].StopTween<TweenSpriteAlpha>();
			}
		}
	}

	/// <summary>
	/// Joint tiles are removed from each slot at enqueue time, before the purge animation plays.
	/// </summary>
	private void PurgeSlots(BetterList<M3Slot> clearSlots, M3Slot clearOriginSlot)
	{
		SlotAnimation purgeAnimation = new SlotAnimation();
		purgeAnimation.type = SlotAnimation.Type.Purge;
		purgeAnimation.clearOriginSlot = clearOriginSlot;
		purgeAnimation.slots = new M3Slot[clearSlots.size];
		for (int clearIdx = 0; clearIdx < clearSlots.size; clearIdx++)
		{
			purgeAnimation.slots[clearIdx] = clearSlots[clearIdx];
			BoardOverlayer.Main.RemoveJointTile(clearSlots[clearIdx]);
		}
		EnqueueAnimation(purgeAnimation);
	}

	private void BossTargetSlots(M3Slot bossSlot, BetterList<M3Slot> targetSlots)
	{
		SlotAnimation targetAnimation = new SlotAnimation();
		targetAnimation.type = SlotAnimation.Type.BossTarget;
		targetAnimation.clearOriginSlot = bossSlot;
		targetAnimation.slots = new M3Slot[targetSlots.size];
		for (int clearIdx = 0; clearIdx < targetSlots.size; clearIdx++)
		{
			targetAnimation.slots[clearIdx] = targetSlots[clearIdx];
		}
		EnqueueAnimation(targetAnimation);
	}

	/// <summary>
	/// Stores the dictionary itself, so changes made to it before this entry plays will show in the
	/// animation.
	/// </summary>
	private void VaultDisperseSlots(Dictionary<M3Slot, BetterList<M3Slot>> vaultDisperseSlots)
	{
		SlotAnimation targetAnimation = new SlotAnimation();
		targetAnimation.type = SlotAnimation.Type.VaultDisperse;
		targetAnimation.vaultDisperseSlots = vaultDisperseSlots;
		EnqueueAnimation(targetAnimation);
	}
	
	/// <summary>
	/// Queues a single-target entry, with the bodyguard stored as the origin and the target as the
	/// only slot.
	/// </summary>
	private void BodyguardAttack(M3Slot bodyguardSlot, M3Slot targetSlot)
	{
		SlotAnimation targetAnimation = new SlotAnimation();
		targetAnimation.type = SlotAnimation.Type.BodyguardAttack;
		targetAnimation.clearOriginSlot = bodyguardSlot;
		targetAnimation.slots = new M3Slot[1];
		targetAnimation.slots[0] = targetSlot;
		EnqueueAnimation(targetAnimation);
	}

	/// <summary>
	/// The water slots are stored by reference, while the fire slots are copied into the slots
	/// array.
	/// </summary>
	private void WaterDouseSlots(BetterList<M3Slot> waterSlots, BetterList<M3Slot> fireSlots)
	{
		SlotAnimation purgeAnimation = new SlotAnimation();
		purgeAnimation.type = SlotAnimation.Type.WaterDouse;
		purgeAnimation.waterSlots = waterSlots;
		purgeAnimation.slots = new M3Slot[fireSlots.size];
		for (int clearIdx = 0; clearIdx < fireSlots.size; clearIdx++)
		{
			purgeAnimation.slots[clearIdx] = fireSlots[clearIdx];
		}
		EnqueueAnimation(purgeAnimation);
	}

	/// <summary>
	/// Appends to the tail, and PeekAnimation and DequeueAnimation work from index 0, which gives
	/// first-in, first-out order.
	/// </summary>
	private void EnqueueAnimation(SlotAnimation slotAnimation)
	{
		mAnimationQueue.Add(slotAnimation);
	}

	private void DequeueAnimation()
	{
		// Does nothing on an empty queue, so an extra call has no effect.
		if (mAnimationQueue.size == 0)
		{
			return;
		}

		mAnimationQueue.RemoveAt(0);
	}

	private SlotAnimation PeekAnimation()
	{
		if (mAnimationQueue.size == 0)
		{
			return null;
		}

		return mAnimationQueue[0];
	}

	private bool IsReadyToAnimate()
	{
		// Ready only when every counted tween has reported finishing and the counter is back to
		// exactly zero.
		return animationWaitCounter == 0;
	}

	/// <summary>
	/// Each call plays at most one entry. The entry is removed after its Perform method returns,
	/// even though its tweens are still running. Callers must check IsReadyToAnimate before
	/// calling, or the next entry will start over the current one. An entry of a type not listed is
	/// dropped without playing.
	/// </summary>
	private void TriggerNextSlotAnimation()
	{
		SlotAnimation nextAnimation = PeekAnimation();
		if (nextAnimation == null)
		{
			return;
		}

		switch (nextAnimation.type)
		{
		case SlotAnimation.Type.Swap:
			PerformSwapAnimation(nextAnimation);
			break;
		case SlotAnimation.Type.Clear:
			PerformClearAnimation(nextAnimation);
			break;
		case SlotAnimation.Type.Collapse:
			PerformCollapseAnimation(nextAnimation);
			break;
		case SlotAnimation.Type.Refresh:
			PerformRefreshAnimation(nextAnimation);
			break;
		case SlotAnimation.Type.Pulse:
			PerformPulseAnimation(nextAnimation);
			break;
		case SlotAnimation.Type.MoveInto:
			PerformMoveAnimation(nextAnimation);
			break;
		case SlotAnimation.Type.Purge:
			PerformPurgeAnimation(nextAnimation);
			break;
		case SlotAnimation.Type.BossTarget:
			PerformBossTargetAnimation(nextAnimation);
			break;
		case SlotAnimation.Type.VaultDisperse:
			PerformVaultDisperseAnimation(nextAnimation);
			break;
		case SlotAnimation.Type.BodyguardAttack:
			PerformBodyguardAttackAnimation(nextAnimation);
			break;
		case SlotAnimation.Type.WaterDouse:
			PerformWaterDouseAnimation(nextAnimation);
				break;
		}

		DequeueAnimation();
	}

	/// <summary>
	/// Each slot tweens to the other's current local position for the same duration. The counter is
	/// raised by 2 here and lowered by 2 in OnSwapFinish.
	/// </summary>
	private void PerformSwapAnimation(SlotAnimation swapAnimation)
	{
		M3Slot targetSlot = swapAnimation.slots[0];
		M3Slot adjacentSlot = swapAnimation.slots[1];

		float duration = swapAnimation.isFastSwap ? FAST_SWAP_TWEEN_DURATION : SWAP_TWEEN_DURATION;

		TweenPosition targetTween = TweenPosition.Begin(targetSlot.gameObject, duration, adjacentSlot.transform.localPosition);
		targetTween.method = UITweener.Method.EaseInOut;
		targetTween.delay = 0.0f;
		targetTween.style = UITweener.Style.Once;

		TweenPosition adjacentTween = TweenPosition.Begin(adjacentSlot.gameObject, duration, targetSlot.transform.localPosition);
		adjacentTween.method = UITweener.Method.EaseInOut;
		adjacentTween.delay = 0.0f;
		adjacentTween.style = UITweener.Style.Once;

		animationWaitCounter += 2;
		StartCoroutine(OnSwapFinish(targetTween, adjacentTween, duration));
	}

	private void PerformMoveAnimation(SlotAnimation moveAnimation)
	{
		M3Slot originSlot = moveAnimation.slots[0];
		M3Slot targetSlot = moveAnimation.slots[1];
		
		// The moving slot uses FAST_SWAP_TWEEN_DURATION and the target uses ZOMBIE_SWAP_DURATION.
		// The finish coroutine first waits the fast duration, then polls both tweens until they
		// end.
		float duration = FAST_SWAP_TWEEN_DURATION;
		TweenPosition originTween = TweenPosition.Begin(originSlot.gameObject, duration, targetSlot.transform.localPosition);
		originTween.method = UITweener.Method.EaseInOut;
		originTween.delay = 0.0f;
		originTween.style = UITweener.Style.Once;
		
		
		TweenPosition targetTween = TweenPosition.Begin(targetSlot.gameObject, ZOMBIE_SWAP_DURATION, originSlot.transform.localPosition);
		targetTween.method = UITweener.Method.EaseInOut;
		targetTween.delay = 0.0f;
		targetTween.style = UITweener.Style.Once;

		// The VIP and survivor checks read the target's type before TradeZombieAttributes runs, so
		// they see the victim's original state.
		if (targetSlot.Type == M3Slot.SlotType.Special && targetSlot.SpecialType == M3Slot.SpecialSlotType.VIP)
		{
			KillVIP(targetSlot);
		}
		else if (targetSlot.Type == M3Slot.SlotType.Special && targetSlot.SpecialType == M3Slot.SpecialSlotType.Ingredient)
		{
			KillSurvivor(targetSlot);
		}
		
		M3Slot.TradeZombieAttributes(ref originSlot, ref targetSlot);
		
		// If the trade leaves the target empty, it is refilled as a random basic slot.
		if(targetSlot.Type == M3Slot.SlotType.Empty)
		{
			targetSlot.Type = M3Slot.SlotType.Basic;
			targetSlot.RandomizeBasicSlot();
		}

		animationWaitCounter += 2;
		StartCoroutine(OnZombieSwapFinish(targetSlot, originTween, targetTween, duration));
	}

	/// <summary>
	/// After the nominal duration, it polls once per frame until both tweens have disabled
	/// themselves. Only then does it release the 2 counts added when the swap started.
	/// </summary>
	private IEnumerator OnSwapFinish(TweenPosition targetTween, TweenPosition adjacentTween, float duration)
	{
		yield return new WaitForSeconds(duration);
		while (targetTween.enabled || adjacentTween.enabled)
		{
			yield return new WaitForEndOfFrame();
		}

		animationWaitCounter -= 2;
	}

	private IEnumerator OnZombieSwapFinish(M3Slot slot, TweenPosition targetTween, TweenPosition adjacentTween, float duration)
	{
		yield return new WaitForSeconds(duration);
		while (targetTween.enabled || adjacentTween.enabled)
		{
			yield return new WaitForEndOfFrame();
		}

		animationWaitCounter -= 2;
	}

	/// <summary>
	/// Instant clears deactivate every slot with no delay. Radiating clears release slots in rings
	/// by squared distance from the origin. Pass n clears slots under n*d*d, where d is
	/// SLOT_SIZE_DIAG, with a delay of (n-1)*CLEAR_TWEEN_DELAY. For example, a slot 1.5d away has
	/// 2.25d*d, so it clears in pass 3 with a delay of 2*CLEAR_TWEEN_DELAY.
	/// </summary>
	private void PerformClearAnimation(SlotAnimation clearAnimation)
	{
		if (clearAnimation.clearType == SlotAnimation.ClearType.Instant)
		{
			for (int slotIdx = 0; slotIdx < clearAnimation.slots.Length; slotIdx++)
			{
				M3Slot slot = clearAnimation.slots[slotIdx];
				AnimateSlotClear(slot);
				slot.Deactivate();
			}
		}
		else if (clearAnimation.clearType == SlotAnimation.ClearType.Radiating)
		{
			BetterList<M3Slot> slotQueue = new BetterList<M3Slot>();
			BetterList<float> distanceQueue = new BetterList<float>();
			foreach (M3Slot slot in clearAnimation.slots)
			{
				slotQueue.Add(slot);
				// Only x and y are kept, because the Vector3 difference is converted to a Vector2
				// before taking the squared length.
				Vector2 diffToOrigin = slot.transform.localPosition - clearAnimation.clearOriginSlot.transform.localPosition;
				distanceQueue.Add(diffToOrigin.sqrMagnitude);
			}

			float threshold = SLOT_SIZE_DIAG * SLOT_SIZE_DIAG;
			float delay = 0.0f;
			while (slotQueue.size > 0)
			{
				for (int slotIdx = 0, idxMax = slotQueue.size; slotIdx < idxMax; slotIdx++)
				{
					M3Slot slot = slotQueue[slotIdx];
					float dist = distanceQueue[slotIdx];

					if (dist < threshold)
					{
                        AnimateSlotClear(slot, delay);
                        slot.Deactivate(delay);
						slotQueue.RemoveAt(slotIdx);
						distanceQueue.RemoveAt(slotIdx);
						// Both indices are stepped back after removal, so the shifted entries are
						// still visited and the loop bound stays within the shortened lists.
						slotIdx--;
						idxMax--;
					}
				}

				// The threshold grows every pass, so each finite distance is eventually reached
				// and the while loop ends.
				threshold += SLOT_SIZE_DIAG * SLOT_SIZE_DIAG;
				delay += CLEAR_TWEEN_DELAY;
			}
		}

		if (!string.IsNullOrEmpty(clearAnimation.clearingAnimation))
		{
			AnimateSlot(clearAnimation.clearOriginSlot, clearAnimation.clearingAnimation);
		}

		if (!string.IsNullOrEmpty(clearAnimation.clearingSound))
		{
			AudioController.Main.PlaySound(clearAnimation.clearingSound);
		}

		// Runs after every clear entry, whatever its type, once the clearing effects have started.
		SetupBossVicinitySlots();
	}

	private void AnimateSlotClear(M3Slot slot, float delay = 0)
	{
		// Passes the slot's current type, colour and flags as separate arguments, capturing its
		// state at this moment for the full overload.
		AnimateSlotClear(slot, delay, slot.Type, slot.BasicType, slot.SpecialType, slot.ConflictType, slot.CrateCondition, slot.Coloured, slot.IsFlipped);
	}
}
