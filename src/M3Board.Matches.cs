/*
 * Finds matches on the board and resolves them into special tiles, queued actions and slot clears.
 * CheckForMatches scans rows, then columns, for runs of matching slots, then adds ingredient and
 * swap-combination matches, collecting them all as MatchInfo objects. ClearMatches sends those
 * matches through the super, platinum, gold and normal passes in that order, turns them into Clear
 * actions on the shared queue, and drains that queue while it waits on animations and Wait
 * actions. DelayedAction drains delayedDetonationSlots the same way, and ProcessSlotClear decides
 * what a single hit does to each kind of slot. These methods share the queue,
 * delayedDetonationSlots and animatedSlots fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public partial class M3Board : MonoBehaviour {
    #region Match Check
    /// <summary>
    /// One MatchInfo is reused for the whole scan. After each stored match it is replaced and after
    /// each short run it is cleared, so every run starts empty. The ingredient check runs only when
    /// both swap slots are null, and the special-combination check only when both are set. When
    /// exactly one of them is set, neither check runs.
    /// </summary>
    public BetterList<MatchInfo> CheckForMatches(M3Slot targetSlot = null, M3Slot adjacentSlot = null)
    {
        // The lookups below treat this array as row-major, with width times height entries. For
        // example, on a board 8 wide, the slot at x 3, y 2 is read from index 2*8+3 = 19.
        M3Slot[] sortedSlots = GetSlotsSortedByPosition();

        BetterList<MatchInfo> matches = new BetterList<MatchInfo>();
        MatchInfo currentMatch = new MatchInfo();

        // Check for horizontal matches
        for(float y = 0f; y < boardDimensions.y; y++)
        {
            for(float x = 0f; x < boardDimensions.x; x++)
            {
                M3Slot checkingSlot = sortedSlots[(int)(y * boardDimensions.x + x)];
                // The shape is set before every slot, so a match that CheckSlotForCurrentMatch
                // stores partway through a row still records the direction it was found in.
                currentMatch.shape = MatchInfo.MatchShape.Horizontal;
                CheckSlotForCurrentMatch(matches, ref currentMatch, checkingSlot);
            }
            // The row is closed here because the sorted array runs straight on into the next row.
            // Without this, a run at the end of one row would go on comparing against the first
            // slot of the next row.
            EndMatch(ref currentMatch, matches);
        }

        // Check for vertical matches
        for(float x = 0f; x < boardDimensions.x; x++)
        {
            for(float y = 0f; y < boardDimensions.y; y++)
            {
                M3Slot checkingSlot = sortedSlots[(int)(y * boardDimensions.x + x)];
                currentMatch.shape = MatchInfo.MatchShape.Vertical;
                CheckSlotForCurrentMatch(matches, ref currentMatch, checkingSlot);
            }
            // Columns are closed for the same reason as rows, so a run at the bottom of one column
            // cannot join the top of the next column.
            EndMatch(ref currentMatch, matches);
        }

        // Check for special movement matches
        if(targetSlot == null && adjacentSlot == null)
        {
            for(float x = 0f; x < boardDimensions.x; x++)
            {
                for(float y = 0f; y < boardDimensions.y; y++)
                {
                    M3Slot checkingSlot = sortedSlots[(int)(y * boardDimensions.x + x)];
                    // At this point currentMatch is empty, since the last EndMatch either replaced
                    // it or cleared it. Each ingredient that passes this check becomes a one-slot
                    // match. It goes into the list directly and skips EndMatch's three-slot
                    // minimum.
                    if(checkingSlot.Type == M3Slot.SlotType.Special && checkingSlot.SpecialType == M3Slot.SpecialSlotType.Ingredient)
                    {
                        M3Slot potentialMatch = FindAdjacentSlot(checkingSlot, Vector3.down);
                        if(potentialMatch != null && potentialMatch.Type == M3Slot.SlotType.Empty && potentialMatch.EmptyType == M3Slot.EmptySlotType.EmptyDrop)
                        {
                            currentMatch.slots.Add(checkingSlot);
                            matches.Add(currentMatch);
                            // A fresh MatchInfo is needed here because the one just added is now
                            // held by the list and must not collect the next ingredient.
                            currentMatch = new MatchInfo();
                        }
                    }
                }
            }
        }

        // Check for normal match with special tile matches
        if(targetSlot != null && adjacentSlot != null)
        {
            // A super swapped with a basic slot is handled in either direction, and the super is
            // always passed as the special slot. A fused combination needs both slots to be Gold,
            // Platinum or Super, and it is only reached when targetSlot is special.
            if(targetSlot.Type == M3Slot.SlotType.Special && targetSlot.SpecialType == M3Slot.SpecialSlotType.Super && adjacentSlot.Type == M3Slot.SlotType.Basic)
            {
                // Super+colored tile match
                AddSpecialMatch(matches, ref currentMatch, targetSlot, adjacentSlot);
            }
            else if(adjacentSlot.Type == M3Slot.SlotType.Special && adjacentSlot.SpecialType == M3Slot.SpecialSlotType.Super && targetSlot.Type == M3Slot.SlotType.Basic)
            {
                // Super+colored tile match
                AddSpecialMatch(matches, ref currentMatch, adjacentSlot, targetSlot);
            }
            else if(targetSlot.Type == M3Slot.SlotType.Special)
            {
                if(targetSlot.SpecialType == M3Slot.SpecialSlotType.Gold || targetSlot.SpecialType == M3Slot.SpecialSlotType.Platinum || targetSlot.SpecialType == M3Slot.SpecialSlotType.Super)
                {
                    // Target slot is bomb, platinum or super slot
                    if(adjacentSlot.Type == M3Slot.SlotType.Special)
                    {
                        if(adjacentSlot.SpecialType == M3Slot.SpecialSlotType.Gold || adjacentSlot.SpecialType == M3Slot.SpecialSlotType.Platinum || adjacentSlot.SpecialType == M3Slot.SpecialSlotType.Super)
                        {
                            // Adjacent slot is bomb, platinum or super slot
                            if(adjacentSlot.SpecialType == M3Slot.SpecialSlotType.Super)
                            {
                                // When the adjacent slot is a super it becomes the special slot.
                                // Otherwise the target leads, so a super swapped with gold or
                                // platinum always carries the enhancement.
                                AddSpecialMatch(matches, ref currentMatch, adjacentSlot, targetSlot, true);
                            }
                            else
                            {
                                AddSpecialMatch(matches, ref currentMatch, targetSlot, adjacentSlot, true);
                            }
                        }
                    }
                }
            }
        }

        return matches;
    }

    /// <summary>
    /// The run grows only while each new slot passes DoSlotsMatch against the match's CurrentSlot.
    /// For example, in the row red, red, red, blue, the three reds make a run of size 3. Blue fails
    /// the check, EndMatch stores the reds, and blue starts the next run.
    /// </summary>
    private void CheckSlotForCurrentMatch(BetterList<MatchInfo> matches, ref MatchInfo currentMatch, M3Slot checkingSlot)
    {
        M3Slot matchSlot = currentMatch.CurrentSlot;

        // First check if the current mating slot still matches, otherwise end the current match
        if(matchSlot != null && !DoSlotsMatch(checkingSlot, matchSlot))
        {
            // Any slot, matching or not, may start an empty run. A non-coloured or empty first
            // slot therefore fails at the next comparison and is cleared as a run of 1.
            EndMatch(ref currentMatch, matches);
        }

        // Add the slot to the current match if it is active
        if (checkingSlot.Active == true)
        {
            currentMatch.slots.Add(checkingSlot);
        }
    }

    /// <summary>
    /// Every check must pass for two slots to match. Both must be non-empty, active and coloured,
    /// share a BasicType, and neither may be a Conflict slot. Because each failing check simply
    /// returns false, their order does not change the result.
    /// </summary>
    private bool DoSlotsMatch(M3Slot checkingSlot, M3Slot matchingSlot)
    {
        if(matchingSlot.NonEmpty == false || checkingSlot.NonEmpty == false)
        {
            // One or both are empty
            return false;
        }
        else if(matchingSlot.Active == false || checkingSlot.Active == false)
        {
            // One or both are not currently active
            return false;
        }
        else if(matchingSlot.Coloured == false || checkingSlot.Coloured == false)
        {
            // One or both is a non-colored block
            return false;
        }
        else if(matchingSlot.BasicType != checkingSlot.BasicType)
        {
            // Slots don't have the same color
            return false;
        }
        else if(matchingSlot.Type == M3Slot.SlotType.Conflict || checkingSlot.Type == M3Slot.SlotType.Conflict)
        {
            // Slot is conflicted
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stores the special slot, plus otherSlot when that is a super, as one match, and colour-binds
    /// the special slot. The first slot's binding is later passed to the Clear action that
    /// ClearMatches builds for this match. Finally the match is stored and currentMatch is
    /// replaced.
    /// </summary>
    private void AddSpecialMatch(BetterList<MatchInfo> matches, ref MatchInfo currentMatch, M3Slot specialSlot, M3Slot otherSlot, bool fuse = false)
    {
        currentMatch.slots.Add(specialSlot);

        if (otherSlot.SpecialType == M3Slot.SpecialSlotType.Super)
            currentMatch.slots.Add(otherSlot);

        specialSlot.isColorBound = true;

        // The bound colour is the special slot's own colour if it has one, and otherwise its
        // partner's. For example, an uncoloured super swapped with a red basic slot binds to red.
        if (specialSlot.Coloured)
        {
            specialSlot.colorBound = specialSlot.BasicType;
        }
        else
        {
            specialSlot.colorBound = otherSlot.BasicType;
        }

        if(fuse)
        {
            // Mark as an enhanced slot
            specialSlot.enhanced = true;
            specialSlot.enhancedType = otherSlot.SpecialType;
            // ProcessSpecialSlots skips suppressed slots, so the fused partner does not queue a
            // Trigger action of its own.
            otherSlot.suppressed = true;

            // A Water colour is carried onto the special slot because ProcessSlotClear only clears
            // fire tiles and fire zombies when the clear's origin slot is Water.
            if (otherSlot.BasicType == M3Slot.BasicSlotType.Water)
            {
                specialSlot.BasicType = M3Slot.BasicSlotType.Water;
            }


            // An enhanced super with a platinum is later turned into a delayed Ghost by
            // ProcessSpecialSlots. Immune 1 keeps the super from being cleared by this match's
            // first pass, and adding the platinum means it is cleared as part of the same match.
            if (specialSlot.SpecialType == M3Slot.SpecialSlotType.Super && otherSlot.SpecialType == M3Slot.SpecialSlotType.Platinum)
            {
                specialSlot.Immune = 1;
                currentMatch.slots.Add(otherSlot);
            }

            // Whichever slot is platinum loses its immunity, except that in a platinum-platinum
            // fusion only otherSlot is reset. Super with platinum takes the else branch, so the
            // platinum is reset.
            if(specialSlot.SpecialType == M3Slot.SpecialSlotType.Platinum && otherSlot.SpecialType != M3Slot.SpecialSlotType.Platinum)
            {
                specialSlot.Immune = 0;
            }
            else if(otherSlot.SpecialType == M3Slot.SpecialSlotType.Platinum)
            {
                otherSlot.Immune = 0;
            }
        }
        matches.Add(currentMatch);
        currentMatch = new MatchInfo();
    }

    /// <summary>
    /// A stored match is replaced, not cleared, because the list now holds that same object. Runs
    /// of one or two slots are just emptied so they can be reused.
    /// </summary>
    private void EndMatch(ref MatchInfo match, BetterList<MatchInfo> matches)
    {
        if(match.slots.size >= 3)
        {
            matches.Add(match);

            match = new MatchInfo();
        }
        else
        {
            match.slots.Clear();
        }
    }
    #endregion Match Check

    #region Generate Special Tiles
    /// <summary>
    /// Removes from every other match each slot that currentMatch contains, so one slot cannot feed
    /// two special tiles. The match itself is skipped by reference. Each removal steps the index
    /// and the bound back by one.
    /// </summary>
    private void RemoveCommonSlots(BetterList<MatchInfo> matches, MatchInfo currentMatch)
    {
        for(int i = 0, imax = matches.size; i < imax; i++)
        {
            MatchInfo searchingMatch = matches[i];
            if(searchingMatch == currentMatch)
            {
                continue;
            }

            for(int j = 0, jMax = searchingMatch.slots.size; j < jMax; j++)
            {
                if(currentMatch.ContainsSlot(searchingMatch.slots[j]) == true)
                {
                    searchingMatch.slots.RemoveAt(j);
                    j--;
                    jMax--;
                }
            }
        }
    }

    /// <summary>
    /// Matches with five or more slots become supers. Once a match is consumed here, the later
    /// passes, which skip consumed matches, leave it alone.
    /// </summary>
    private void ParseSuperMatches(BetterList<MatchInfo> matches, M3Slot targetSlot, M3Slot adjacentSlot)
    {
        for(int i = 0, iMax = matches.size; i < iMax; i++)
        {
            MatchInfo searchingMatch = matches[i];
            if(searchingMatch.slots.size >= 5 && !searchingMatch.IsConsumed)
            {
                GenerateSuperTile(searchingMatch, targetSlot, adjacentSlot);
                // A crossing match that loses its shared slot may drop below three slots, so the
                // platinum and gold passes skip it. Its remaining slots are still queued for
                // clearing in ClearMatches.
                RemoveCommonSlots(matches, searchingMatch);
                searchingMatch.Consume();
            }
        }
    }

    /// <summary>
    /// The middle index is size/2 rounded down, so index 2 of a five-slot match or index 3 of a
    /// six-slot one. If the player's swap put a slot into the match, that slot is used instead,
    /// with targetSlot checked first.
    /// </summary>
    private void GenerateSuperTile(MatchInfo match, M3Slot targetSlot, M3Slot adjacentSlot)
    {
        // If player move didn't generate a slot, use the center most slot to start of the five slot match
        M3Slot centerSlot = match.slots[(int)(match.slots.size * 0.5f)];

        // If player move generated a slot, save that slot instead to use as the super tile
        if (match.ContainsSlot(targetSlot) == true)
        {
            centerSlot = targetSlot;
        }
        else if (match.ContainsSlot(adjacentSlot) == true)
        {
            centerSlot = adjacentSlot;
        }


        // If center most slot is a platinum tile, continue to move past it until another tile is found
        for (int i = 0; i < match.slots.size && centerSlot.Type == M3Slot.SlotType.Special && centerSlot.SpecialType == M3Slot.SpecialSlotType.Platinum; i++ )
        {
            centerSlot = match.slots[i];
        }

        // Make center most slot the super tile
        if(centerSlot.Type == M3Slot.SlotType.Basic)
        {
            // Immune 1 lets the new tile absorb the clear of its own match, because
            // ProcessSlotClear then decrements Immune instead of clearing the slot. With
            // MarkedDetonation false, ProcessSpecialSlots only marks the tile on that pass and
            // does not trigger it.
            centerSlot.Immune = 1; //Super is now immune to one match check
            centerSlot.MarkedDetonation = false;
        }
        else if(centerSlot.Type == M3Slot.SlotType.Special)
        {
            // A slot that was already special keeps its MarkedDetonation value, so it can still
            // trigger during this clear.
            centerSlot.Immune = 1;
        }
        centerSlot.Type = M3Slot.SlotType.Special;
        centerSlot.SpecialType = M3Slot.SpecialSlotType.Super;
        centerSlot.SetDetonationType(M3Slot.SpecialSlotType.Super);
        BoardOverlayer.Main.RemoveJointTile(centerSlot);

        AudioController.Main.PlaySound("chime_matched5");

        centerSlot.setupSlot = true;
    }
    
    /// <summary>
    /// Two unconsumed matches of at least three slots that share a slot form a platinum. For
    /// example, a horizontal three and a vertical three crossing at a corner become one five-slot
    /// match i, and match j keeps only the corner slot.
    /// </summary>
    private void ParsePlatinumMatches(BetterList<MatchInfo> matches)
    {
        for(int i = 0, iMax = matches.size; i < iMax; i++)
        {
            if(matches[i].slots.size < 3 || matches[i].IsConsumed)
            {
                continue;
            }

            bool firstLink = true;

            for(int j = (i + 1), jMax = matches.size; j < jMax; j++)
            {
                if(matches[j].slots.size < 3 || matches[j].IsConsumed)
                {
                    continue;
                }

                // Find a slot that matches between the two matches
                M3Slot sharedSlot = null;
                // If the two matches share more than one slot, the last pair found in this order
                // wins.
                for (int k = 0, kMax = matches[i].slots.size; k < kMax; k++)
                {
                    for (int l = 0, lMax = matches[j].slots.size; l < lMax; l++)
                    {
                        if(matches[i].slots[k] == matches[j].slots[l])
                        {
                            sharedSlot = matches[i].slots[k];
                        }
                    }
                }

                if(sharedSlot != null)
                {
                    // Found shared slot, which marks as a platinum match
                    if (firstLink == true)
                    {
                        firstLink = false;
                        // Only match i's first link makes a tile. Any later match that crosses i
                        // just loses the shared slot.
                        GeneratePlatinumTile(sharedSlot, matches[i], matches[j]);

                        // Merge the other match to this one to keep it as a single match
                        for (int k = 0, kMax = matches[j].slots.size; k < kMax; k++)
                        {
                            if (matches[j].slots[k] != sharedSlot)
                            {
                                matches[i].slots.Add(matches[j].slots[k]);
                                // Each moved slot is removed from j at once, so k and its bound
                                // step back one to keep the next slot in view. The shared slot
                                // stays in j.
                                matches[j].slots.RemoveAt(k);
                                k--;
                                kMax--;
                            }
                        }

                        // Consuming i keeps the gold and normal passes from treating the merged,
                        // corner-shaped match again.
                        matches[i].Consume();
                    }
                    else
                    {
                        // Just remove the shared slot from the second match
                        matches[j].slots.Remove(sharedSlot);
                    }
                }
            }
        }
    }

    /// <summary>
    /// MarkedDetonation is reset on the slot that was passed in, before the walk that follows may
    /// move on to another slot.
    /// </summary>
    private void GeneratePlatinumTile(M3Slot sharedSlot, MatchInfo firstMatch, MatchInfo secondMatch)
    {
        if (sharedSlot.Type == M3Slot.SlotType.Basic)
        {
            sharedSlot.MarkedDetonation = false;
        }

        // A platinum shared slot is passed over by walking the first match, then the second, from
        // index 0 until a non-platinum slot turns up.
        for (int i = 0; i < firstMatch.slots.size && sharedSlot.Type == M3Slot.SlotType.Special && sharedSlot.SpecialType == M3Slot.SpecialSlotType.Platinum; i++)
        {
            sharedSlot = firstMatch.slots[i];
        }

        for (int i = 0; i < secondMatch.slots.size && sharedSlot.Type == M3Slot.SlotType.Special && sharedSlot.SpecialType == M3Slot.SpecialSlotType.Platinum; i++)
        {
            sharedSlot = secondMatch.slots[i];
        }

        sharedSlot.Type = M3Slot.SlotType.Special;
        sharedSlot.SpecialType = M3Slot.SpecialSlotType.Platinum;
        sharedSlot.SetDetonationType(M3Slot.SpecialSlotType.Platinum);
        // Immune 2 means two direct hits are absorbed before the slot can be cleared. On the first
        // hit ProcessSpecialSlots marks it and Immune drops from 2 to 1. On the second hit it
        // triggers, and because Immune is at most 1 it becomes a delayed Ghost.
        sharedSlot.Immune = 2; //Platinum is now immune to two match checks
        BoardOverlayer.Main.RemoveJointTile(sharedSlot);

        AudioController.Main.PlaySound("chime_matched4");

        sharedSlot.setupSlot = true;
    }

    /// <summary>
    /// Takes matches of four or more slots that no earlier pass consumed. Supers have already
    /// claimed five-slot runs, and platinum merges are consumed, so the shape seen here is the one
    /// set during the scan.
    /// </summary>
    private void ParseGoldMatches(BetterList<MatchInfo> matches, M3Slot targetSlot, M3Slot adjacentSlot)
    {
        for(int i = 0, iMax = matches.size; i < iMax; i++)
        {
            MatchInfo searchingMatch = matches[i];
            if (searchingMatch.slots.size >= 4 && !searchingMatch.IsConsumed)
            {
                GenerateGoldTile(searchingMatch, targetSlot, adjacentSlot);
                RemoveCommonSlots(matches, searchingMatch);
                searchingMatch.Consume();
            }
        }
    }

    private void GenerateGoldTile(MatchInfo match, M3Slot targetSlot, M3Slot adjacentSlot)
    {
        // If player move didn't generate a slot, use the center most slot of the match
        M3Slot centerSlot = match.slots[(int)(match.slots.size * 0.5f)];

        // If player move generated a slot, save that slot instead to use as the gold tile
        if (match.ContainsSlot(targetSlot) == true)
        {
            centerSlot = targetSlot;
        }
        else if (match.ContainsSlot(adjacentSlot) == true)
        {
            centerSlot = adjacentSlot;
        }


        // If center most slot is a platinum tile, continue to move past it until another tile is found
        for (int i = 0; i < match.slots.size && centerSlot.Type == M3Slot.SlotType.Special && centerSlot.SpecialType == M3Slot.SpecialSlotType.Platinum; i++)
        {
            centerSlot = match.slots[i];
        }

        // Make center most slot the gold tile
        if (centerSlot.Type == M3Slot.SlotType.Basic)
        {
            centerSlot.Immune = 1; //Gold is now immune to one match check
            centerSlot.MarkedDetonation = false;
        }
        else if(centerSlot.Type == M3Slot.SlotType.Special)
        {
            centerSlot.Immune = 1;
        }

        // The gold tile's GoldType follows the run's direction. ClearMatches and DelayedAction
        // later copy it into DetonationShape.
        if (match.shape == MatchInfo.MatchShape.Horizontal)
        {
            centerSlot.GoldType = M3Slot.Shape.Horizontal;
        }
        else if (match.shape == MatchInfo.MatchShape.Vertical)
        {
            centerSlot.GoldType = M3Slot.Shape.Vertical;
        }
        centerSlot.Type = M3Slot.SlotType.Special;
        centerSlot.SpecialType = M3Slot.SpecialSlotType.Gold;
        centerSlot.SetDetonationType(M3Slot.SpecialSlotType.Gold);
        BoardOverlayer.Main.RemoveJointTile(centerSlot);

        AudioController.Main.PlaySound("chime_matched4");

        centerSlot.setupSlot = true;
    }
    #endregion Generate Special Tiles

    #region Clearing Slots
    private void ParseNormalMatches(BetterList<MatchInfo> matches)
    {
        // Process all remaining normal matches
        for (int i = 0, iMax = matches.size; i < iMax; i++)
        {
            MatchInfo searchingMatch = matches[i];
            // Each normal match plays the sound for its first slot's colour, then is consumed.
            // Matches below three slots play no sound.
            if (searchingMatch.slots.size >= 3 && !searchingMatch.IsConsumed)
            {
                // Play regular match sound
                AudioController.Main.PlayTileSound(searchingMatch.slots[0].BasicType);
                searchingMatch.Consume();
            }
        }
    }

    /// <summary>
    /// A coroutine that resolves a list of matches into special tiles and clears. It finishes only
    /// after the queue is empty and MinimumTurnDelay has run. The swap slots decide where new
    /// special tiles are placed.
    /// </summary>
    private IEnumerator ClearMatches(BetterList<MatchInfo> matches, M3Slot targetSlot, M3Slot adjacentSlot)
    {
        BetterList<M3Slot> clearSlots = new BetterList<M3Slot>();
        animatedSlots.Clear();
        
        // So Conflict-Gold slot clears will detonate slots based on the original shape of the gold
        foreach (MatchInfo match in matches)
        {
            foreach (M3Slot slot in match.slots)
            {
                if(slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.Gold)
                {
                    slot.DetonationShape = slot.GoldType;
                }
            }
        }

        // The order matters. Super has to come before gold, otherwise a five-slot run would be
        // made gold, since gold accepts four or more. RemoveCommonSlots after each super or gold,
        // together with consuming merged platinum matches, keeps a slot from feeding a second
        // special tile.
        ParseSuperMatches(matches, targetSlot, adjacentSlot);
        ParsePlatinumMatches(matches);
        ParseGoldMatches(matches, targetSlot, adjacentSlot);
        ParseNormalMatches(matches);

        // slotActed spans every match, so a slot shared by two matches goes into only the first
        // match's Clear action. Each action takes its colour binding from the match's first slot.
        BetterList<M3Slot> slotActed = new BetterList<M3Slot>();
        foreach (MatchInfo match in matches)
        {
            BetterList<M3Slot> matchClearSlots = new BetterList<M3Slot>();

            for (int i = 0, iMax = match.slots.size; i < iMax; i++)
            {
                if(slotActed.Contains(match.slots[i]))
                {
                    continue;
                }

                slotActed.Add(match.slots[i]);
                matchClearSlots.Add(match.slots[i]);
            }

            if (match.slots.size > 0)
            {
                M3Action.AddAction(queue, matchClearSlots.ToArray(), M3Action.ActionType.Clear, match.slots[0].isColorBound, match.slots[0].colorBound);
            }
        }

        minTurnDelay = true;
        
        // Run through the action queue
        while (queue.size > 0)
        {
            // Wait until any animations on the board have concluded before continuing
            while(mAnimationQueue.size > 0 || animationWaitCounter > 0)
            {
                yield return new WaitForEndOfFrame();
            }

            if(queue.size == 0)
            {
                break;
            }

            BetterList<M3Slot> actionClearSlots = new BetterList<M3Slot>();
            // ProcessAction fills actionClearSlots, which is then filtered against clearSlots so
            // each slot reaches TriggerClearCallback only once in this call. For example, if
            // actions one and two both clear slot S, only action one reports it.
            ProcessAction(queue[0], ref actionClearSlots);

            for (int i = 0; i < actionClearSlots.size; i++)
            {
                if (clearSlots.Contains(actionClearSlots[i]) == true)
                {
                    actionClearSlots.RemoveAt(i);
                    i--;
                    continue;
                }
                else
                {
                    clearSlots.Add(actionClearSlots[i]);
                }
            }
            
            TriggerClearCallback(actionClearSlots);

            // Wait if the current action is non-instant
            if (queue[0].AType == M3Action.ActionType.Wait)
            {
                float longestWaitTime = 0f;
                for (int i = 0; i < queue.size; i++)
                {
                    // Go until we stumble upon a non wait action, removing the wait actions as we go to prevent
                    // their actions from being processed during the next loop
                    if (queue[i].AType != M3Action.ActionType.Wait)
                    {
                        break;
                    }
                    else
                    {
                        if(queue[i].WaitTime > longestWaitTime)
                        {
                            longestWaitTime = queue[i].WaitTime;
                        }
                        queue.RemoveAt(i);
                        i--;
                    }
                }
                yield return new WaitForSeconds(longestWaitTime);
            }
            else
            {
                queue.Remove(queue[0]);
            }

            
        }

        yield return StartCoroutine(MinimumTurnDelay(MINIMUM_TURN_DELAY));

        if (clearSlots.size > 0)
        {
            clearSlots.Clear();
        }
    }

    /// <summary>
    /// A coroutine that detonates slots held in delayedDetonationSlots. Crucible slots are taken
    /// out of that list and all detonated, in random order. With no crucibles, one random slot from
    /// the list detonates.
    /// </summary>
    private IEnumerator DelayedAction()
    {
        BetterList<M3Slot> clearSlots = new BetterList<M3Slot>();
        BetterList<M3Slot> zombieMadnessSlots = new BetterList<M3Slot>();


        for (int i = 0; i < delayedDetonationSlots.size; i++ )
        {
            if (delayedDetonationSlots[i].SpecialType == M3Slot.SpecialSlotType.Crucible)
            {
                zombieMadnessSlots.Add(delayedDetonationSlots[i]);
                delayedDetonationSlots.RemoveAt(i);
                i--;
            }
            else if (delayedDetonationSlots[i].SpecialType == M3Slot.SpecialSlotType.Gold)
            {
                // Gold slots get their DetonationShape from GoldType here, as in ClearMatches,
                // before any of them can detonate.
                delayedDetonationSlots[i].DetonationShape = delayedDetonationSlots[i].GoldType;
            }
        }

        // zombie madness detonate first, in a random order
        if (zombieMadnessSlots.size > 0)
        {
            // Each pass takes the front slot and puts it back at a random index from 0 to size,
            // inclusive, because Random.Range's integer maximum is exclusive. The loop runs as
            // many times as there are crucibles, since the size is restored after each insert.
            for (int i = 0; i < zombieMadnessSlots.size; i++ )
            {
                M3Slot zombieMadnessSlot = zombieMadnessSlots[0];
                zombieMadnessSlots.RemoveAt(0);
                int randomIndex = Random.Range(0, zombieMadnessSlots.size + 1);
                zombieMadnessSlots.Insert(randomIndex, zombieMadnessSlot);
            }

            foreach (M3Slot slot in zombieMadnessSlots)
            {
                BetterList<M3Slot> actionClearSlots = new BetterList<M3Slot>();
                M3Action.AddAction(queue, slot, M3Action.ActionType.Clear, true, slot.BasicType);

                for (int i = 0; i < actionClearSlots.size; i++)
                {
                    if (clearSlots.Contains(actionClearSlots[i]) == true)
                    {
                        actionClearSlots.RemoveAt(i);
                        i--;
                        continue;
                    }
                    else
                    {
                        clearSlots.Add(actionClearSlots[i]);
                    }
                }

                TriggerClearCallback(actionClearSlots);

                // A Wait after each crucible's Clear action spaces the detonations
                // CRUCIBLE_DETONATE_DELAY apart when the queue is drained. For example, two
                // crucibles give Clear A, Wait, Clear B, Wait.
                M3Action.AddWait(queue, CRUCIBLE_DETONATE_DELAY);
            }
        }
        // only detonate one tile if there are no zombie madness tiles
        else
        {
            // This branch expects delayedDetonationSlots to hold at least one slot. The slot it
            // picks is removed so it cannot detonate again on a later call.
            M3Slot slot = delayedDetonationSlots[Random.Range(0, delayedDetonationSlots.size)];
            M3Action.AddAction(queue, slot, M3Action.ActionType.Clear, true, slot.BasicType);
            delayedDetonationSlots.Remove(slot);
        }

        minTurnDelay = true;
        // Run through the action queue
        while (queue.size > 0)
        {
            BetterList<M3Slot> actionClearSlots = new BetterList<M3Slot>();
            ProcessAction(queue[0], ref actionClearSlots);

            // detonation override for tiny crucibles
            if (queue[0].AType == M3Action.ActionType.Clear && queue[0].Detonate == M3Action.DetonateType.TinyCrucible)
            {
                // When the head is a TinyCrucible Clear, the last TinyCrucible Trigger in the
                // queue is moved to index 1. It then runs right after the head is removed.
                for (int i = queue.size - 1; i >= 0; i-- )
                {
                    if (queue[i].AType == M3Action.ActionType.Trigger && queue[i].Detonate == M3Action.DetonateType.TinyCrucible)
                    {
                        // found a crucible, move it closer to the action
                        M3Action partyZombieTrigger = queue[i];
                        queue.RemoveAt(i);
                        queue.Insert(1, partyZombieTrigger);
                        break;
                    }
                }
            }

            for (int i = 0; i < actionClearSlots.size; i++)
            {
                if (clearSlots.Contains(actionClearSlots[i]) == true)
                {
                    actionClearSlots.RemoveAt(i);
                    i--;
                    continue;
                }
                else
                {
                    clearSlots.Add(actionClearSlots[i]);
                }
            }

            TriggerClearCallback(actionClearSlots);
            
            // Wait if the current action is non-instant
            if (queue[0].AType == M3Action.ActionType.Wait)
            {
                float longestWaitTime = 0f;
                for (int i = 0; i < queue.size; i++)
                {
                    // Go until we stumble upon a non wait action, removing the wait actions as we go to prevent
                    // their actions from being processed during the next loop
                    if (queue[i].AType != M3Action.ActionType.Wait)
                    {
                        break;
                    }
                    else
                    {
                        if (queue[i].WaitTime > longestWaitTime)
                        {
                            longestWaitTime = queue[i].WaitTime;
                        }
                        queue.RemoveAt(i);
                        i--;
                    }
                }
                yield return new WaitForSeconds(longestWaitTime);
            }
            else
            {
                queue.Remove(queue[0]);
            }
        }

        yield return StartCoroutine(MinimumTurnDelay(MINIMUM_TURN_DELAY));

        if (clearSlots.size > 0)
        {
            clearSlots.Clear();
        }
    }

    /// <summary>
    /// A slot that is special, already marked and not suppressed queues a Trigger action. Any other
    /// slot is only marked. So a freshly created special tile triggers on the second hit, not the
    /// first. Platinum and enhanced supers become Ghosts held in delayedDetonationSlots for
    /// DelayedAction. Every other triggered special is removed from that list.
    /// </summary>
    private void ProcessSpecialSlots(M3Slot actionSlot, bool isColorBound, M3Slot.BasicSlotType colorBound)
    {
        if (actionSlot.Type == M3Slot.SlotType.Special && actionSlot.MarkedDetonation && !actionSlot.suppressed)
        {
            M3Action.AddAction(queue, actionSlot, M3Action.ActionType.Trigger, isColorBound, colorBound);

            if (actionSlot.SpecialType == M3Slot.SpecialSlotType.Super && actionSlot.enhanced && actionSlot.enhancedType == M3Slot.SpecialSlotType.Platinum)
            {
                actionSlot.SpecialType = M3Slot.SpecialSlotType.Ghost;
                actionSlot.DetonationType = M3Slot.SpecialSlotType.Super;
                delayedDetonationSlots.Add(actionSlot);
            }
            else if(actionSlot.SpecialType == M3Slot.SpecialSlotType.Platinum)
            {
                // Platinum only becomes a Ghost once at most one immunity point remains, so its
                // first trigger while at Immune 2 leaves it as platinum.
                if(actionSlot.Immune <= 1)
                {
                    actionSlot.SpecialType = M3Slot.SpecialSlotType.Ghost;
                    actionSlot.DetonationType = M3Slot.SpecialSlotType.Platinum;
                    delayedDetonationSlots.Add(actionSlot);
                }
            }
            else
            {
                delayedDetonationSlots.Remove(actionSlot);
            }
        }
        else
        {
            actionSlot.MarkedDetonation = true;
        }
    }

    /// <summary>
    /// Applies one hit to actionSlot. Slots to remove go into clearSlots, and shouldClearAdjacent
    /// reports whether the hit may go on to neighbouring slots. processedSlots, bossDamageSlots and
    /// vaultsHit are shared across one resolution, so repeat hits within it are ignored.
    /// </summary>
    private void ProcessSlotClear(BetterList<M3Slot> processedSlots, BetterList<M3Slot> bossDamageSlots, BetterList<M3Slot> vaultsHit, 
        BetterList<M3Slot> clearSlots, M3Slot actionSlot, bool isColorBound, M3Slot.BasicSlotType colorBound, M3Slot clearOriginSlot, out bool shouldClearAdjacent, bool isAdjacentSlot = false, M3Slot adjacencySource = null)
    {
        shouldClearAdjacent = false;

        // Aleady processed
        if (processedSlots.Contains(actionSlot))
        {
            // shouldClearAdjacent is still false on this early return, so a repeat hit never
            // spreads.
            return;
        }
        else
        {
            processedSlots.Add(actionSlot);
        }

        // Only direct hits can mark or trigger a special slot. Hits that come from an adjacent
        // slot skip this step.
        if (isAdjacentSlot == false)
        {
            ProcessSpecialSlots(actionSlot, isColorBound, colorBound);
        }

        BetterList<AttachTile> testTile;
        bool[] attachType;
        BoardOverlayer.Main.GetAttachedTiles(actionSlot, out testTile, out attachType);
        // It defaults to true, and the obstacle branches below that soak up the hit set it back to
        // false. Bosses, vaults, crates, plain slots and an uncleared fire zombie leave it true.
        shouldClearAdjacent = true;

        if (actionSlot.IsBoss)
        {
            // Damage boss slots
            if (actionSlot.AssociatedBossSlot.BossHealth > 0)
            {
                // If the origin slot is a super, re-deal a hit so all 3 hits the boss
                M3Slot alternateBossClear = null;
                // The chosen slot is the source of the boss damage. It is a non-super origin slot;
                // for a hit from an adjacent slot, a Basic adjacency source; or for a bare hit,
                // the slot itself. A super origin hitting directly picks no source. Hits from an
                // adjacent slot read adjacencySource without a null check.
                if (clearOriginSlot != null && (clearOriginSlot.Type != M3Slot.SlotType.Special || clearOriginSlot.SpecialType != M3Slot.SpecialSlotType.Super))
                {
                    alternateBossClear = clearOriginSlot;
                }
                else if (isAdjacentSlot == true)
                {
                    if(adjacencySource.Type == M3Slot.SlotType.Basic)
                    {
                        alternateBossClear = adjacencySource;
                    }
                }
                else if(clearOriginSlot == null && adjacencySource == null)
                {
                    alternateBossClear = actionSlot;
                }

                // Each source damages the boss once. For example, if one match X hits two cells of
                // the same boss, the first cell adds X and lowers BossHealth, and the second finds
                // X already listed and does nothing.
                if(alternateBossClear != null && !bossDamageSlots.Contains(alternateBossClear))
                {
                    bossDamageSlots.Add(alternateBossClear);
                    actionSlot.AssociatedBossSlot.BossHealth--;

                    if (actionSlot.AssociatedBossSlot.BossHealth > 0)
                    {
                        AnimateSlotClear(actionSlot.AssociatedBossSlot);
                        AudioController.Main.PlaySound("boss_attack");
                    }
                    else
                    {
                        clearSlots.Add(actionSlot.AssociatedBossSlot);
                    }
                }
            }
        }
        // This is one is for the neutral zombie
        else if (actionSlot.Type == M3Slot.SlotType.Conflict && actionSlot.ConflictType == M3Slot.ConflictSlotType.Zombie)
        {
            bool shouldClear = false;
            // Non-fire zombies take every hit. A fire zombie needs a Water origin that is coloured
            // or a Ghost, a coloured Water adjacency source, or a direct hit with no origin.
            if (actionSlot.ZombieType != HordeSpawnTile.ZombieType.Fire){
                shouldClear = true;
            }else if((clearOriginSlot != null
                     && ((clearOriginSlot.Coloured || (clearOriginSlot.Type == M3Slot.SlotType.Special && clearOriginSlot.SpecialType == M3Slot.SpecialSlotType.Ghost)) && clearOriginSlot.BasicType == M3Slot.BasicSlotType.Water))
                     || ((isAdjacentSlot && adjacencySource != null && adjacencySource.Coloured && adjacencySource.BasicType == M3Slot.BasicSlotType.Water) || (clearOriginSlot == null && !isAdjacentSlot))
                     ){
                shouldClear = true;
            }
            if(shouldClear){
                // Immunity absorbs the hit before the zombie can be cleared, but the hit still
                // does not spread.
                if (actionSlot.Immune > 0)
                {
                    actionSlot.Immune--;
                }
                else
                {
                    clearSlots.Add(actionSlot);
                }   
                shouldClearAdjacent = false;
            }
        }

        else if (actionSlot.Type == M3Slot.SlotType.Conflict && 
            (actionSlot.ConflictType == M3Slot.ConflictSlotType.Wound || actionSlot.ConflictType == M3Slot.ConflictSlotType.Debris))
        {
            // Wound and debris never pass a hit on, even when immunity absorbs it.
            if (actionSlot.Immune > 0)
            {
                actionSlot.Immune--;
            }
            else
            {
                clearSlots.Add(actionSlot);
            }
            shouldClearAdjacent = false;
        }
        else if(actionSlot.Type == M3Slot.SlotType.Conflict && actionSlot.ConflictType == M3Slot.ConflictSlotType.Vault)
        {
            // A vault counts only one hit per resolution and only while it is active. It is
            // cleared once VaultHits equals the length of VaultDispersion, checked after
            // AnimateVaultHit.
            if (actionSlot.Active && !vaultsHit.Contains(actionSlot))
            {
                vaultsHit.Add(actionSlot);
                actionSlot.AnimateVaultHit();
                if (actionSlot.VaultHits == actionSlot.VaultDispersion.Length)
                {
                    clearSlots.Add(actionSlot);
                }
            }
        }
        else if (attachType[(int)AttachTile.Type.Ice])
        {
            BoardOverlayer.Main.ClearAttachedTile(actionSlot, AttachTile.Type.Ice);
            shouldClearAdjacent = false;
        }
        else if (actionSlot.Type == M3Slot.SlotType.Conflict && actionSlot.ConflictType == M3Slot.ConflictSlotType.Fire)
        {
            // Fire clears under the same Water conditions as a fire zombie, and it blocks the
            // spread whether or not it clears.
            if ((clearOriginSlot != null 
                && ((clearOriginSlot.Coloured || (clearOriginSlot.Type == M3Slot.SlotType.Special && clearOriginSlot.SpecialType == M3Slot.SpecialSlotType.Ghost)) && clearOriginSlot.BasicType == M3Slot.BasicSlotType.Water))
                || ((isAdjacentSlot && adjacencySource != null && adjacencySource.Coloured && adjacencySource.BasicType == M3Slot.BasicSlotType.Water) || (clearOriginSlot == null && !isAdjacentSlot)) )
            {
                clearSlots.Add(actionSlot);
            }
            shouldClearAdjacent = false;
        }
        else if (attachType[(int)AttachTile.Type.Prison])
        {
            // Only break the chain when the chained slot itself is cleared, not when an adjacent slot is
            if (!isAdjacentSlot)
            {
                BoardOverlayer.Main.ClearAttachedTile(actionSlot, AttachTile.Type.Prison);
            }
            shouldClearAdjacent = false;
        }
        else if (actionSlot.Type == M3Slot.SlotType.Conflict && actionSlot.ConflictType == M3Slot.ConflictSlotType.Crate)
        {
            AnimateSlotClear(actionSlot);
            if (actionSlot.CrateCondition == M3Slot.CrateConditionLevel.Cracked)
            {
                actionSlot.BreakOpenCrate();
            }
            else
            {
                // Each hit steps CrateCondition to the enum value one below it. At Cracked the
                // crate breaks open instead.
                actionSlot.CrateCondition = (M3Slot.CrateConditionLevel)((int)actionSlot.CrateCondition - 1);
            }
        }
        else if (!isAdjacentSlot)
        {
            // Plain slots react only to direct hits. Immunity is spent first, which is how new
            // super, gold and platinum tiles survive their own match.
            if (actionSlot.Immune > 0)
            {
                actionSlot.Immune--;
            }
            else
            {
                clearSlots.Add(actionSlot);
            }

            // The brush attachment is cleared on every direct hit, even one that immunity
            // absorbed.
            if (attachType[(int)AttachTile.Type.Brush])
            {
                BoardOverlayer.Main.ClearAttachedTile(actionSlot, AttachTile.Type.Brush);
            }
        }
    }
    #endregion Clearing Slots
}
