/*
 * Turns queued board actions into slot clears and board changes. ProcessAction runs one action: a
 * Clear action clears its slots, their neighbours, vaults and water effects right away, while a
 * Trigger action works out which slots a power-up hits and queues new Clear and Wait actions. The
 * shape helpers (LineClear, CrucibleSlash, Explosion, CacheChain, CacheGlobal) only gather slots
 * and never change them. The rest of the file handles turn-level hazards: spawning special tiles,
 * placing and spreading conflict tiles, and a coroutine that moves zombies one at a time between
 * animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public partial class M3Board : MonoBehaviour {
	/// <summary>
	/// Runs one dequeued action, adding every slot it clears to clearSlots, which is passed by
	/// reference and stays shared with the caller. Trigger actions clear nothing themselves; they
	/// insert follow-up actions into queue with index argument 1 and then append a Wait for the
	/// trigger slot.
	/// </summary>
	void ProcessAction(M3Action action, ref BetterList<M3Slot> clearSlots)
	{
		if(action.AType == M3Action.ActionType.Clear)
		{
			// These lists are shared by every ProcessSlotClear call for this action, so state such
			// as vaults and boss damage builds up across the primary slots and their neighbours
			// alike.
			BetterList<M3Slot> processedSlots = new BetterList<M3Slot>();
			BetterList<M3Slot> bossDamageSlots = new BetterList<M3Slot>();
			// originalSlots and adjacentSlots are parallel lists: entry i of adjacentSlots holds
			// the neighbours of originalSlots[i], and the second pass relies on that pairing.
			BetterList<M3Slot> originalSlots = new BetterList<M3Slot>();
			BetterList<BetterList<M3Slot>> adjacentSlots = new BetterList<BetterList<M3Slot>>();
			BetterList<M3Slot> vaults = new BetterList<M3Slot>();
			bool clearAdjacent;
		
			foreach(M3Slot slot in action.Slots)
			{
				// Inactive slots are skipped both here and in the neighbour pass below.
				if(!slot.Active)
					continue;
				
				ProcessSlotClear(processedSlots, bossDamageSlots, vaults, clearSlots, slot, action.IsColorBound, action.ColorBound, action.ClearOriginSlot, out clearAdjacent);
			
				// When ProcessSlotClear reports clearAdjacent, up to four orthogonal neighbours
				// are recorded (fewer at the board edge, where FindAdjacentSlot gives null) for a
				// later pass instead of being cleared now.
				if(clearAdjacent)
				{
					originalSlots.Add(slot);
					BetterList<M3Slot> cache = new BetterList<M3Slot>();
					adjacentSlots.Add(cache);
					M3Slot tempSlot = FindAdjacentSlot(slot, Vector3.up);
					if(tempSlot != null) cache.Add(tempSlot);
			
					tempSlot = FindAdjacentSlot(slot, Vector3.down);
					if(tempSlot != null) cache.Add(tempSlot);
			
					tempSlot = FindAdjacentSlot(slot, Vector3.left);
					if(tempSlot != null) cache.Add(tempSlot);
			
					tempSlot = FindAdjacentSlot(slot, Vector3.right);
					if(tempSlot != null) cache.Add(tempSlot);
				}
			}
		
			// Neighbours are handled only after every primary slot, without a colour bound, with
			// the trailing true flag and with their source slot from the parallel originalSlots
			// list.
			for(int i = 0; i < adjacentSlots.size; i++)
			{
				for(int j = 0; j < adjacentSlots[i].size; j++)
				{
					if(!adjacentSlots[i][j].Active)
						continue;
				
					ProcessSlotClear(processedSlots, bossDamageSlots, vaults, clearSlots, adjacentSlots[i][j], false, M3Slot.BasicSlotType.Ammo, action.ClearOriginSlot, out clearAdjacent, true, originalSlots[i]);
				}
			}
		
			// Vault dispersal runs as a coroutine, so it continues over later frames while the
			// clear below goes ahead at once.
			StartCoroutine(DisperseAllVaults(vaults, clearSlots));
		
			if(action.ClearType == SlotAnimation.ClearType.Purge)
				PurgeSlots(clearSlots, action.ClearOriginSlot);
			else
				ClearSlots(clearSlots, action.ClearType, action.ClearOriginSlot, action.TriggerAnimation, action.TriggerSound);
		
			// Water tiles condition to douse flames
			BetterList<M3Slot> waterSlots = new BetterList<M3Slot>();
			// Only slots cleared by this action can douse fire, and only when they are coloured
			// Water and neither enhanced nor suppressed.
			foreach(M3Slot slot in clearSlots)
			{
				if(slot.Coloured && slot.BasicType == M3Slot.BasicSlotType.Water && !slot.enhanced && !slot.suppressed)
					waterSlots.Add(slot);
			}
		
			DouseFire(waterSlots, clearSlots);
		
			
			if(action.AnimationData != null)
			{
				BoardAnimationController.Main.AddAnimation(action.AnimationData.prefix, action.AnimationData.location, action.AnimationData.delay, true);
			}
		}
		else if(action.AType == M3Action.ActionType.Trigger 
			&& action.Slots.Length > 0
			&& !action.Slots[0].suppressed)
		{
			// Handle the power up actions
			M3Slot triggerSlot = action.Slots[0];
			// The trigger slot loses its enhanced flag before any detonation; Explosion5x5 and the
			// colour-bound branch of ColorDoublePurge set it again below.
			triggerSlot.enhanced = false;
			if(action.Detonate == M3Action.DetonateType.Line)
			{
				// The range is the larger board dimension, so the line covers the whole board
				// whatever the trigger's position; on an 8x10 board range is 10. Width 1 means a
				// single line.
				M3Action powerUpClear = M3Action.AddActionAtIndex(queue, 
					LineClear(triggerSlot, triggerSlot.DetonationShape, (int)Mathf.Max(boardDimensions.x, boardDimensions.y), 1).ToArray(), 
					M3Action.ActionType.Clear, 
					1,
					ACTION_WAIT_TIME);
						
				// A null result means the clear was not queued; the method then returns before the
				// Wait or any animation settings are added.
				if(powerUpClear == null)
					return;
				
				powerUpClear.ClearType = SlotAnimation.ClearType.Radiating;
				powerUpClear.ClearOriginSlot = triggerSlot;
				M3Action.AddAction(queue, triggerSlot, M3Action.ActionType.Wait, false);
				
				// A Horizontal shape gets "beam_vert" and a Vertical shape gets "beam_horz"; any
				// other shape leaves TriggerAnimation unset.
				if(triggerSlot.DetonationShape == M3Slot.Shape.Horizontal)
					powerUpClear.TriggerAnimation = "beam_vert";
				else if(triggerSlot.DetonationShape == M3Slot.Shape.Vertical)
					powerUpClear.TriggerAnimation = "beam_horz";
				
				powerUpClear.TriggerSound = "line_clear";
			}
			else if(action.Detonate == M3Action.DetonateType.Crucible)
			{
				M3Action powerUpClear = M3Action.AddActionAtIndex(queue, 
					CrucibleSlash(triggerSlot, (int)Mathf.Max(boardDimensions.x, boardDimensions.y), 1).ToArray(),
					M3Action.ActionType.Clear, 
					1,
					ACTION_WAIT_TIME);
						
				if(powerUpClear == null)
					return;
				
				powerUpClear.ClearType = SlotAnimation.ClearType.Radiating;
				powerUpClear.ClearOriginSlot = triggerSlot;
				powerUpClear.TriggerAnimation = "slash";
				powerUpClear.TriggerSound = "line_clear";
				M3Action.AddAction(queue, triggerSlot, M3Action.ActionType.Wait, false);
			}
			else if(action.Detonate == M3Action.DetonateType.TinyCrucible)
			{
				// With range 1 and width 1 CrucibleSlash gives at most the four orthogonal
				// neighbours, and the true flag leaves out Crucible special slots.
				M3Slot[] slots = CrucibleSlash(triggerSlot, 1, 1, true).ToArray();
				
				M3Action powerUpClear = M3Action.AddActionAtIndex(queue,
					slots,
					M3Action.ActionType.Clear, 
					1,
					ACTION_WAIT_TIME);
						
				if(powerUpClear == null)
					return;
				
				// Slots hit by this small slash are marked so they add no score; null entries are
				// skipped.
				foreach(M3Slot s in slots)
				{
					if(s != null)
						s.suppressScore = true;
				}
			
				powerUpClear.ClearType = SlotAnimation.ClearType.Radiating;
				powerUpClear.ClearOriginSlot = triggerSlot;
				M3Action.AddAction(queue, triggerSlot, M3Action.ActionType.Wait, false);
			}
			else if(action.Detonate == M3Action.DetonateType.CrucibleMega)
			{
				// The mega version queues two width-3 clears, three rows and then three columns,
				// with a Wait of PULSE_DURATION between them; each gets its own null check.
				M3Action powerUpClear = M3Action.AddActionAtIndex(queue, 
					LineClear(triggerSlot, M3Slot.Shape.Horizontal, (int)Mathf.Max(boardDimensions.x, boardDimensions.y), 3).ToArray(), 
					M3Action.ActionType.Clear, 
					1,
					ACTION_WAIT_TIME);
						
				if(powerUpClear == null)
					return;
				
				powerUpClear.ClearType = SlotAnimation.ClearType.Radiating;
				powerUpClear.ClearOriginSlot = triggerSlot;
				powerUpClear.TriggerAnimation = "3slash_vert";
				powerUpClear.TriggerSound = "line_clear";
				M3Action.AddActionAtIndex(queue, triggerSlot, M3Action.ActionType.Wait, 1, PULSE_DURATION);
				
				M3Action powerUpClear2 = M3Action.AddActionAtIndex(queue, 
					LineClear(triggerSlot, M3Slot.Shape.Vertical, (int)Mathf.Max(boardDimensions.x, boardDimensions.y), 3).ToArray(), 
					M3Action.ActionType.Clear, 
					1,
					ACTION_WAIT_TIME);
						
				if(powerUpClear2 == null)
					return;
				
				powerUpClear2.ClearType = SlotAnimation.ClearType.Radiating;
				powerUpClear2.ClearOriginSlot = triggerSlot;
				powerUpClear2.TriggerAnimation = "3slash_horz";
				powerUpClear2.TriggerSound = "line_clear";
				
				M3Action.AddAction(queue, triggerSlot, M3Action.ActionType.Wait, false);				
			}
			else if(action.Detonate == M3Action.DetonateType.Explosion3x3)
			{
				// Explosion with range 1 covers the 3x3 square minus the centre, at most 8 slots;
				// range 2 below covers 5x5 minus the centre, at most 24.
				M3Action powerUpClear = M3Action.AddActionAtIndex(queue, 
					Explosion(triggerSlot, 1).ToArray(), 
					M3Action.ActionType.Clear, 
					1,
					ACTION_WAIT_TIME);
						
				if(powerUpClear == null)
					return;
				
				powerUpClear.ClearType = SlotAnimation.ClearType.Radiating;
				powerUpClear.ClearOriginSlot = triggerSlot;
				powerUpClear.TriggerAnimation = "pulse_ring_small";
				powerUpClear.TriggerSound = "pulse";
				M3Action.AddAction(queue, triggerSlot, M3Action.ActionType.Wait, false);
			}
			else if(action.Detonate == M3Action.DetonateType.Explosion5x5)
			{
				M3Action powerUpClear = M3Action.AddActionAtIndex(queue,
					Explosion(triggerSlot, 2).ToArray(), 
					M3Action.ActionType.Clear, 
					1,
					ACTION_WAIT_TIME);
						
				if(powerUpClear == null)
					return;
				
				powerUpClear.ClearType = SlotAnimation.ClearType.Radiating;
				powerUpClear.ClearOriginSlot = triggerSlot;
				powerUpClear.TriggerAnimation = "pulse_ring_large";
				powerUpClear.TriggerSound = "pulse";
				// The 5x5 branch leaves the trigger slot enhanced after queuing its clear.
				triggerSlot.enhanced = true;
				M3Action.AddAction(queue, triggerSlot, M3Action.ActionType.Wait, false);
			}
			else if(action.Detonate == M3Action.DetonateType.ColorPurge)
			{
				// When the action has no colour, the most common basic type is picked and written
				// back into the action, so later reads of action.ColorBound see that choice.
				if(!action.IsColorBound)
					action.ColorBound = FindMostCommonBasicSlotType();
				
				M3Action powerUpClear = M3Action.AddActionAtIndex(queue, 
					CacheGlobal(true, action.ColorBound).ToArray(), 
					M3Action.ActionType.Clear, 
					1,
					ACTION_WAIT_TIME);
						
				if(powerUpClear == null)
					return;
				
				powerUpClear.ClearType = SlotAnimation.ClearType.Purge;
				powerUpClear.ClearOriginSlot = triggerSlot;
				M3Action.AddAction(queue, triggerSlot, M3Action.ActionType.Wait, false);
			}
			else if(action.Detonate == M3Action.DetonateType.ColorOverload)
			{
				// Overload does not queue a Clear here; only the Wait is appended after the call.
				OverloadAndDetonateBasicSlots(action.ColorBound);
				M3Action.AddAction(queue, triggerSlot, M3Action.ActionType.Wait, false);
			}
			else if(action.Detonate == M3Action.DetonateType.ColorDoublePurge)
			{
				// The branch is chosen by the slot's own isColorBound flag, not the action's. In
				// the colour-bound case the colour is used once, then the slot drops the flag and
				// becomes an enhanced Platinum slot.
				if(triggerSlot.isColorBound)
				{
					M3Action powerUpClear = M3Action.AddActionAtIndex(queue,
						CacheGlobal(true, action.ColorBound).ToArray(), 
						M3Action.ActionType.Clear, 
						1,
						ACTION_WAIT_TIME);
						
					if(powerUpClear == null)
						return;
				
					powerUpClear.ClearType = SlotAnimation.ClearType.Purge;
					powerUpClear.ClearOriginSlot = triggerSlot;
					triggerSlot.isColorBound = false;
					triggerSlot.enhanced = true;
					triggerSlot.enhancedType = M3Slot.SpecialSlotType.Platinum;
					
					M3Action.AddAction(queue, triggerSlot, M3Action.ActionType.Wait, false);
				}
				else
				{
					M3Action powerUpClear = M3Action.AddActionAtIndex(queue, 
						CacheGlobal(true, FindMostCommonBasicSlotType()).ToArray(), 
						M3Action.ActionType.Clear, 
						1,
						ACTION_WAIT_TIME);
						
					if(powerUpClear == null)
						return;
				
					powerUpClear.ClearType = SlotAnimation.ClearType.Purge;
					powerUpClear.ClearOriginSlot = triggerSlot;
					
					M3Action.AddAction(queue, triggerSlot, M3Action.ActionType.Wait, false);
				}
			}
			else if(action.Detonate == M3Action.DetonateType.Global)
			{
				// Draws without replacement from a copy of the board's slots, which gives a random
				// permutation of every slot in orderedSlots.
				List<M3Slot> potentialSlots = new List<M3Slot>(slots);
				M3Slot[] orderedSlots = new M3Slot[slots.Length];
				for(int i = 0; i < orderedSlots.Length; i++)
				{
					int index = UnityEngine.Random.Range(0, potentialSlots.Count);
					orderedSlots[i] = potentialSlots[index];
					potentialSlots.RemoveAt(index);
				}
				
				int soundIndex = 0;
				// soundIndex goes up on every pass, skipped slots included, so the "match5_clear"
				// sound plays only on passes 0, 10, 20 and so on that reach the queuing step.
				for(int i = (orderedSlots.Length - 1); i >= 0; i--, soundIndex++)
				{
					if(orderedSlots[i] == action.Slots[0]) continue;
					
					// Ingredient, VIP and Protector specials survive a global clear, as does the
					// trigger slot itself.
					if(orderedSlots[i].Type == M3Slot.SlotType.Special
					&& (orderedSlots[i].SpecialType == M3Slot.SpecialSlotType.Ingredient
					|| orderedSlots[i].SpecialType == M3Slot.SpecialSlotType.VIP
					|| orderedSlots[i].SpecialType == M3Slot.SpecialSlotType.Protector))
						continue;
					
					orderedSlots[i].suppressScore = true;
					
					// Each remaining slot gets its own Clear with a "special_break" animation at
					// its position, followed by a GLOBAL_CLEAR_DELAY wait, so the slots clear one
					// at a time.
					M3Action powerUpClear = M3Action.AddActionAtIndex(queue,
						orderedSlots[i],
						M3Action.ActionType.Clear, 
						1,
						ACTION_WAIT_TIME,
						new BoardAnimation.PackedData(){prefix = "special_break", location = orderedSlots[i].transform.localPosition});
						
					// If the clear could not be queued, its delay Wait is skipped as well.
					if(powerUpClear == null)
						continue;
					
					powerUpClear.TriggerSound = soundIndex % 10 == 0 ? "match5_clear" : string.Empty;
					M3Action.AddActionAtIndex(queue, orderedSlots[i], M3Action.ActionType.Wait, 1, GLOBAL_CLEAR_DELAY);
				}
				
				M3Action.AddAction(queue, triggerSlot, M3Action.ActionType.Wait, false);
			}
		}
	}

	/// <summary>
	/// Sets minTurnDelay back to false once delay seconds of scaled game time have passed.
	/// </summary>
	IEnumerator MinimumTurnDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		minTurnDelay = false;
	}
	
	/// <summary>
	/// Collects slots along a line through matchSlot without changing them, apart from
	/// NpcBrushClear being called on every offset, null or not. For Horizontal the range runs over
	/// the second offset component and the width over the first; for any other shape they swap.
	/// Width 3 gives offsets -1..1 across the line, and width 1 gives only 0.
	/// </summary>
	BetterList<M3Slot> LineClear(M3Slot matchSlot, M3Slot.Shape shape, int range, int width)
	{
		BetterList<M3Slot> cache = new BetterList<M3Slot>();
		Vector2 boardPos = GetSlotBoardPosition(matchSlot);
		if(shape == M3Slot.Shape.Horizontal)
		{
			for(int j = -range; j <= range; j++)
			{
				for(int i = -((width - 1) / 2); i <= ((width - 1) / 2); i++)
				{
					// The centre offset is skipped, so matchSlot itself is never part of the
					// result.
					if(i == 0 && j == 0) continue;
					
					M3Slot slot = FindAdjacentSlot(matchSlot, new Vector3(i, j, 0));
					NpcBrushClear(slot);
					
					// A slot qualifies if it is interactable, holds an Ice or Brush joint tile, is
					// a conflict tile or is imprisoned, and it must also be new to the list and
					// not indestructible.
					if(slot != null
					&& (slot.Interactable ||
					BoardOverlayer.Main.HasJointTile(slot, AttachTile.Type.Ice, AttachTile.Type.Brush) ||
					slot.Type == M3Slot.SlotType.Conflict ||
					slot.AfflictionStatus == M3Slot.Affliction.Imprisoned) &&
					!cache.Contains(slot) && !slot.Indestructible) 
					{
						cache.Add(slot);
					}
				}
			}
		}
		else
		{
			for(int i = -range; i <= range; i++)
			{
				for(int j = -((width - 1) / 2); j <= ((width - 1) / 2); j++)
				{
					if(i == 0 && j == 0) continue;
					
					M3Slot slot = FindAdjacentSlot(matchSlot, new Vector3(i, j, 0));
					NpcBrushClear(slot);
					
					if(slot != null
					&& (slot.Interactable ||
					BoardOverlayer.Main.HasJointTile(slot, AttachTile.Type.Ice, AttachTile.Type.Brush) ||
					slot.Type == M3Slot.SlotType.Conflict ||
					slot.AfflictionStatus == M3Slot.Affliction.Imprisoned) &&
					!cache.Contains(slot) && !slot.Indestructible) 
					{
						cache.Add(slot);
					}
				}
			}
		}
		
		return cache;
	}
	
	/// <summary>
	/// Collects both the line along the second offset component and the line along the first, in
	/// that order; cache.Contains drops the slots the two passes share. When ignorePartyZombies is
	/// true, Crucible special slots are left out.
	/// </summary>
	BetterList<M3Slot> CrucibleSlash(M3Slot matchSlot, int range, int width, bool ignorePartyZombies = false)
	{
		BetterList<M3Slot> cache = new BetterList<M3Slot>();
		
		for(int j = -range; j <= range; j++)
		{
			for(int i = -((width - 1) / 2); i <= ((width - 1) / 2); i++)
			{
				if(i == 0 && j == 0) continue;
				
				M3Slot slot = FindAdjacentSlot(matchSlot, new Vector3(i, j, 0));
				NpcBrushClear(slot);
				if(slot != null
					&& (slot.Interactable ||
					BoardOverlayer.Main.HasJointTile(slot, AttachTile.Type.Ice, AttachTile.Type.Brush) ||
					slot.Type == M3Slot.SlotType.Conflict ||
					slot.AfflictionStatus == M3Slot.Affliction.Imprisoned) &&
					!cache.Contains(slot) && !slot.Indestructible
					&& !(ignorePartyZombies && slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.Crucible)) 
				{
						cache.Add(slot);
				}
			}
		}
		
		for(int i = -range; i <= range; i++)
		{
			for(int j = -((width - 1) / 2); j <= ((width - 1) / 2); j++)
			{
				if(i == 0 && j == 0) continue;
				
				M3Slot slot = FindAdjacentSlot(matchSlot, new Vector3(i, j, 0));
				NpcBrushClear(slot);
				if(slot != null
					&& (slot.Interactable ||
					BoardOverlayer.Main.HasJointTile(slot, AttachTile.Type.Ice, AttachTile.Type.Brush) ||
					slot.Type == M3Slot.SlotType.Conflict ||
					slot.AfflictionStatus == M3Slot.Affliction.Imprisoned) &&
					!cache.Contains(slot) && !slot.Indestructible
					&& !(ignorePartyZombies && slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.Crucible)) 
				{
						cache.Add(slot);
				}
			}
		}
		
		return cache;
	}
	
	/// <summary>
	/// Collects the full square of side 2*range+1 around matchSlot, minus the centre, using the
	/// same eligibility test as LineClear.
	/// </summary>
	BetterList<M3Slot> Explosion(M3Slot matchSlot, int range)
	{
		BetterList<M3Slot> cache = new BetterList<M3Slot>();
		
		for(int i = -range; i <= range; i++)
		{
			for(int j = -range; j <= range; j++)
			{
				if(i == 0 && j == 0) continue;
				M3Slot slot = FindAdjacentSlot(matchSlot, new Vector3(i, j, 0));
				NpcBrushClear(slot);
				if(slot != null
					&& (slot.Interactable ||
					BoardOverlayer.Main.HasJointTile(slot, AttachTile.Type.Ice, AttachTile.Type.Brush) ||
					slot.Type == M3Slot.SlotType.Conflict ||
					slot.AfflictionStatus == M3Slot.Affliction.Imprisoned) &&
					!cache.Contains(slot) && !slot.Indestructible) 
				{
						cache.Add(slot);
				}
			}
		}
		
		return cache;
	}
	
	/// <summary>
	/// Collects every eligible coloured slot of one basic type. That type is colorBound when
	/// isColorBound is true, otherwise a random available type. The index j*x+i assumes
	/// GetSlotsSortedByPosition returns x*y slots in row order.
	/// </summary>
	BetterList<M3Slot> CacheChain(M3Slot matchSlot, bool isColorBound, M3Slot.BasicSlotType colorBound)
	{
		BetterList<M3Slot> cache = new BetterList<M3Slot>();

		M3Slot.BasicSlotType type = isColorBound ? colorBound : Main.RandomAvailableType();
		M3Slot[] sortedSlots = GetSlotsSortedByPosition();
		for(int j = 0, nR = (int)boardDimensions.y; j < nR; j++)
		{
			for(int i = 0, nC = (int)boardDimensions.x; i < nC; i++)
			{
				int index = j * (int)boardDimensions.x + i;
				if((sortedSlots[index].Interactable ||
				BoardOverlayer.Main.HasJointTile(sortedSlots[index], AttachTile.Type.Ice, AttachTile.Type.Brush) ||
				sortedSlots[index].Type == M3Slot.SlotType.Conflict ||
				sortedSlots[index].AfflictionStatus == M3Slot.Affliction.Imprisoned) &&
				!cache.Contains(sortedSlots[index]) && sortedSlots[index].Coloured && sortedSlots[index].BasicType == type)
				{
					cache.Add(sortedSlots[index]);
				}
			}
		}
		
		return cache;
	}
	
	/// <summary>
	/// Collects active eligible slots in the order set by CompareSlotPositionsForGlobalClear. With
	/// isColorBound false the colour test is skipped and every eligible slot is taken.
	/// </summary>
	BetterList<M3Slot> CacheGlobal(bool isColorBound, M3Slot.BasicSlotType colorBound)
	{
		BetterList<M3Slot> cache = new BetterList<M3Slot>();
		
		M3Slot[] sortedSlots = GetSlotsSortedByPosition(CompareSlotPositionsForGlobalClear);
		for(int i = 0, count = sortedSlots.Length; i < count; i++)
		{
			if(!sortedSlots[i].Active)
				continue;
			
			if((sortedSlots[i].Interactable ||
			BoardOverlayer.Main.HasJointTile(sortedSlots[i], AttachTile.Type.Ice, AttachTile.Type.Brush) ||
			sortedSlots[i].Type == M3Slot.SlotType.Conflict ||
			sortedSlots[i].AfflictionStatus == M3Slot.Affliction.Imprisoned) &&
			!cache.Contains(sortedSlots[i]) && !sortedSlots[i].Indestructible)
			{
				if(!isColorBound || (sortedSlots[i].Coloured && sortedSlots[i].BasicType == colorBound))
					cache.Add(sortedSlots[i]);
			}
		}
		
		return cache;
	}
	
	/// <summary>
	/// Turns up to numBonusTiles random plain basic slots into special tiles of the given type.
	/// Candidates are active basic slots with no Ice or Prison joint tile, read in row order.
	/// </summary>
	public void CreateSpecialTiles(M3Slot.SpecialSlotType type, int numBonusTiles, bool isPowerup = false, int tutorialStep = 1)
	{
		BetterList<M3Slot> slots = new BetterList<M3Slot>();
		M3Slot[] sortedSlots = GetSlotsSortedByPosition();
		for(int j = 0, nR = (int)boardDimensions.y; j < nR; j++)
		{
			for(int i = 0, nC = (int)boardDimensions.x; i < nC; i++)
			{
				int index = j * (int)boardDimensions.x + i;
				if(sortedSlots[index].Type == M3Slot.SlotType.Basic && sortedSlots[index].Active &&
					!BoardOverlayer.Main.HasJointTile(sortedSlots[index], AttachTile.Type.Ice) &&
					!BoardOverlayer.Main.HasJointTile(sortedSlots[index], AttachTile.Type.Prison))
				{
					slots.Add(sortedSlots[index]);
				}
			}
		}
		
		for(int i = 0; i < numBonusTiles; i++)
		{
			int c = 0;
		
			// On the tutorial path the first slot marked for this tutorialStep is converted and
			// the whole method returns, so at most one tile is made there and the remaining count
			// is dropped.
			if(tutorial != null)
			{
				foreach(M3Slot s in slots)
				{
					if(s.TutorialTile == true && s.TutorialStep == tutorialStep)
					{
						s.Type = M3Slot.SlotType.Special;
						s.SpecialType = type;
						
						if(s.SpecialType == M3Slot.SpecialSlotType.Super)
							s.GoldType = UnityEngine.Random.Range(0, 2) == 1 ? M3Slot.Shape.Horizontal : M3Slot.Shape.Vertical;
						
						if(s.SpecialType == M3Slot.SpecialSlotType.Platinum)
							s.Immune = 1;
						
						TweenScale t = UITweener.Begin<TweenScale>(s.gameObject, 1.0f);
						t.method = UITweener.Method.EaseInOut;
						t.delay = 0.0f;
						t.from = new Vector3(2f, 2f, 1f);
						t.to = M3Slot.SLOT_SCALE;
						t.style = UITweener.Style.Once;
						
						return;
					}
				}
			}
			
			// Gives each tile at most 51 random picks, with c from 0 to 50, and gives up on that
			// tile when the candidates run out or the picks are used up.
			while(c++ <= 50)
			{
				if(slots.size == 0)
					break;

				M3Slot slot = slots[UnityEngine.Random.Range(0, slots.size)];
				// The Prison test applies only while c < 50, so the last pick may land on a prison
				// slot.
				if(slot.Type == M3Slot.SlotType.Special 
				|| slot.Type  == M3Slot.SlotType.Conflict
				|| (BoardOverlayer.Main.HasJointTile(slot, AttachTile.Type.Prison) && c < 50))
				{
					continue;
				}
				
				// Powerup Super and Protector tiles change only when the indicator callback runs,
				// so their slot stays basic for now; removing it from slots below keeps it from
				// being picked twice.
				if(isPowerup && type == M3Slot.SpecialSlotType.Super)
				{
					BoardIndicatorLayer.Main.DisplayGrenadePowerup(slot, delegate() {
						SpawnSpecialTile(type, slot);
					});
				}
				else if(isPowerup && type == M3Slot.SpecialSlotType.Protector)
				{
					BoardIndicatorLayer.Main.DisplayBodyguardPowerup(slot, delegate() {
						SpawnSpecialTile(type, slot);
					});
				}
				else
				{
					SpawnSpecialTile(type, slot);
				}
				
				slots.Remove(slot);
				break;
			}
		}
	}
	
	/// <summary>
	/// Random.Range(0, 2) with integers returns 0 or 1, so a Super tile gets Horizontal or Vertical
	/// with equal chance. The tile scales from double size down to SLOT_SCALE over one second.
	/// </summary>
	private void SpawnSpecialTile(M3Slot.SpecialSlotType type, M3Slot slot)
	{
		slot.Type = M3Slot.SlotType.Special;
		slot.SpecialType = type;
		
		if(slot.SpecialType == M3Slot.SpecialSlotType.Super)
			slot.GoldType = UnityEngine.Random.Range(0, 2) == 1 ? M3Slot.Shape.Horizontal : M3Slot.Shape.Vertical;
		
		if(slot.SpecialType == M3Slot.SpecialSlotType.Platinum)
			slot.Immune = 1;
		
		TweenScale t = UITweener.Begin<TweenScale>(slot.gameObject, 1.0f);
		t.method = UITweener.Method.EaseInOut;
		t.delay = 0.0f;
		t.from = new Vector3(2f, 2f, 1f);
		t.to = M3Slot.SLOT_SCALE;
		t.style = UITweener.Style.Once;
		
		if(type == M3Slot.SpecialSlotType.Protector)
		{
			// Protector tiles start their action half a second later, through
			// DelayedProtectorAction.
			StartCoroutine(DelayedProtectorAction(slot));
		}
	}
	
	private IEnumerator DelayedProtectorAction(M3Slot slot)
	{
		yield return new WaitForSeconds(0.5f);
		ProtectorsAction(slot, 255f);
	}
	
	/// <summary>
	/// Keeps picking random slots, with repeats allowed, and turns each interactable one into a
	/// Wound until numWounds have been placed. The level fails and the loop stops once
	/// GetCandidateSlots is empty and an ObjectiveController exists.
	/// </summary>
	public void CreateWounds(int numWounds)
	{
		M3Slot[] sortedSlots = GetSlotsSortedByPosition();
		while(numWounds > 0)
		{
			M3Slot slot = sortedSlots[UnityEngine.Random.Range(0, sortedSlots.Length)];
			if(slot.Interactable)
			{
				slot.Type = M3Slot.SlotType.Conflict;
				slot.ConflictType = M3Slot.ConflictSlotType.Wound;
				numWounds--;
			}
			
			if(GetCandidateSlots().size == 0 && ObjectiveController.Main != null)
			{
				ObjectiveController.Main.FailLevel(false);
				break;
			}
		}
	}
	
	/// <summary>
	/// Turns every Wound conflict slot into a Bleed slot in place.
	/// </summary>
	public void UpgradeWounds()
	{
		M3Slot[] sortedSlots = GetSlotsSortedByPosition();
		for(int i = 0; i < sortedSlots.Length; i++)
		{
			if(slots[i].Type == M3Slot.SlotType.Conflict && slots[i].ConflictType == M3Slot.ConflictSlotType.Wound)
			{
				slots[i].ConflictType = M3Slot.ConflictSlotType.Bleed;
			}
		}
	}
	
	/// <summary>
	/// Picks a random existing conflict tile of the type cycles times, with repeats allowed, and
	/// tries to spread it once per pick. Tiles spread during this call are not added to cache, so
	/// they cannot spread again in the same call. With no tiles of the type, nothing happens and
	/// the fail check is skipped.
	/// </summary>
	public void PropagateConflictTile(M3Slot.ConflictSlotType type, int cycles = 1)
	{
		M3Slot[] sortedSlots = GetSlotsSortedByPosition();
		BetterList<M3Slot> cache = new BetterList<M3Slot>();
		for(int i = 0; i < sortedSlots.Length; i++)
		{
			if(sortedSlots[i].Type == M3Slot.SlotType.Conflict && sortedSlots[i].ConflictType == type)
			{
				cache.Add(sortedSlots[i]);
			}
		}
		
		if(cache.size == 0)
			return;
		
		for(int i = 0; i < cycles; i++)
			AttemptPropagation(cache[UnityEngine.Random.Range(0, cache.size)], type);
		
		if(GetCandidateSlots().size == 0 && ObjectiveController.Main != null)
		{
			ObjectiveController.Main.FailLevel(false);
		}
	}
	
	/// <summary>
	/// Chooses one of four directions at random; Random.Range(0, 4) gives 0 to 3 with equal chance.
	/// </summary>
	void AttemptPropagation(M3Slot host, M3Slot.ConflictSlotType conflictType)
	{
		M3Slot slot;
		// Come up with a direction to propagate
		int dir = UnityEngine.Random.Range(0, 4);
		if(dir == 0)
			slot = FindAdjacentSlot(host, Vector3.up);
		else if(dir == 1)
			slot = FindAdjacentSlot(host, Vector3.down);
		else if(dir == 2)
			slot = FindAdjacentSlot(host, Vector3.right);
		else
			slot = FindAdjacentSlot(host, Vector3.left);
		
		// Spreading stops silently at the board edge or on a slot that is not NonEmpty; any other
		// neighbour is overwritten, including a conflict tile of another type.
		if(slot == null || !slot.NonEmpty)
			return;
		
		slot.Type = M3Slot.SlotType.Conflict;
		slot.ConflictType = conflictType;
	}
	
	/// <summary>
	/// Entry point that runs the zombie turn as a coroutine, so it returns before any zombie has
	/// moved.
	/// </summary>
	public void MoveZombies()
	{
		StartCoroutine(MoveZombiesCoroutine());
	}
	
	IEnumerator MoveZombiesCoroutine()
	{
		M3Slot[] sortedSlots = GetSlotsSortedByPosition();
		BetterList<M3Slot> zombies = new BetterList<M3Slot>();
		
		for(int i = 0; i < sortedSlots.Length; i++)
		{
			// Only active Zombie conflict slots move, and they are gathered before any of them
			// moves.
			if(sortedSlots[i].Active && sortedSlots[i].Type == M3Slot.SlotType.Conflict && sortedSlots[i].ConflictType == M3Slot.ConflictSlotType.Zombie)
			{
				zombies.Add(sortedSlots[i]);
			}
		}
		
		if(zombies.size > 0)
		{
			AudioController.Main.PlaySound("zombie_growl", false);
			foreach(M3Slot zombie in zombies)
			{
				while(ShouldWaitForAnimations()) yield return new WaitForEndOfFrame();
				AttemptZombieMove(zombie);
			}
			
			StartCoroutine(CheckForSlotRefreshing());
			
			// The extra frame gives CheckForSlotRefreshing a chance to start its animations before
			// the wait below checks for them.
			yield return new WaitForEndOfFrame();
			
			while(ShouldWaitForAnimations()) yield return new WaitForEndOfFrame();
			
			BetterList<M3Slot> deadFireZombies = new BetterList<M3Slot>();
			foreach(M3Slot zombie in zombies)
			{
				// A Fire zombie aged 3 or more is removed after moving, so age 2 survives this
				// turn and age 3 does not.
				if(zombie.ZombieType == HordeSpawnTile.ZombieType.Fire
				&& zombie.FireZombieAge >= 3)
				{
					deadFireZombies.Add(zombie);
				}
			}
			
			if(deadFireZombies.size > 0)
			{
				foreach(M3Slot slot in deadFireZombies)
				{
					AnimateSlotClear(slot, 0f);
					slot.Deactivate();
				}
				
				// mWaitingForInput is false while PerformAllBoardClears runs and becomes true
				// again only after that coroutine ends.
				mWaitingForInput = false;
				
				yield return StartCoroutine(PerformAllBoardClears());
				
				mWaitingForInput = true;
			}
		}
	}
}
