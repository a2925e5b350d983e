/*
 * Finds possible moves on the match-three board, uses them to show hints, and reshuffles the board
 * when no move remains. It also handles player input, power-ups, fire and the post-game cascade.
 * GetCandidateSlots scans a row-major copy of the slots and stores its result in
 * currentCandidates, which ShowHint and CheckForSlotRefreshing read. Player input goes through
 * OnStartInput or OnSlotInput into the AnimateSlots coroutine, which clears matches, spreads fire
 * and ends the turn. The mWaitingForInput and bonusCascading flags are turned off while a
 * coroutine owns the board and turned back on when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public partial class M3Board : MonoBehaviour
{
    /// <summary>
    /// Returns every move the player could make, built in three passes over a row-major slot array.
    /// For each candidate it records the slot to be moved and the slots it would line up with. The
    /// horizontal pass walks each row while remembering the two slots before the current one. The
    /// vertical pass does the same down each column. The last pass looks at Super, Gold and
    /// Platinum specials, which combine with a neighbour rather than forming a line. Duplicates are
    /// dropped in AddCandidate.
    /// </summary>
    private BetterList<CandidateMatch> GetCandidateSlots()
    {
        BetterList<CandidateMatch> candidates = new BetterList<CandidateMatch>();
        // Indexing as y * boardDimensions.x + x assumes this array holds exactly width times
        // height slots, ordered row by row. For example, on an 8-wide board the cell (3, 2) is at
        // index 19.
        M3Slot[] sortedSlots = GetSlotsSortedByPosition();
        // previousSlot is the slot at column x-1 and lastPreviousSlot the one at x-2. Both are
        // reset at the end of each row so that a pair never spans a row boundary.
        M3Slot previousSlot = null;
        M3Slot lastPreviousSlot = null;
        for (float y = 0; y < boardDimensions.y; y++)
        {
            for (float x = 0; x < boardDimensions.x; x++)
            {
                M3Slot currentSlot = sortedSlots[(int)(y * boardDimensions.x + x)];
                if (previousSlot != null)
                {
                    // The current slot matches the one at x-1, so this is a pair. A third matching
                    // piece can finish the line at column x-2 or at column x+1.
                    if (DoSlotsMatch(currentSlot, previousSlot))
                    {
                        // The slot at x-2 is the gap to fill. It can be filled from x-3 in the
                        // same row, or from x-2 in row y-1 or y+1. Each source is only tried when
                        // CheckForSlotInteraction accepts it together with the gap slot.
                        M3Slot farLeftSlot = GetSlotAtOffset(sortedSlots, x, y, -2, 0);
                        if (farLeftSlot != null)
                        {
                            M3Slot threeLeftSlot = GetSlotAtOffset(sortedSlots, x, y, -3, 0);
                            if (CheckForSlotInteraction(farLeftSlot, threeLeftSlot))
                            {
                                CheckPotentialSlotForCandidate(previousSlot, threeLeftSlot, currentSlot, candidates);
                            }
                            M3Slot upLeftSlot = GetSlotAtOffset(sortedSlots, x, y, -2, -1);
                            if (CheckForSlotInteraction(farLeftSlot, upLeftSlot))
                            {
                                CheckPotentialSlotForCandidate(previousSlot, upLeftSlot, currentSlot, candidates);
                            }
                            M3Slot downLeftSlot = GetSlotAtOffset(sortedSlots, x, y, -2, 1);
                            if (CheckForSlotInteraction(farLeftSlot, downLeftSlot))
                            {
                                CheckPotentialSlotForCandidate(previousSlot, downLeftSlot, currentSlot, candidates);
                            }
                        }
                        // The slot at offset (1, 0) is the gap on the other side of the pair. It
                        // can be filled from x+2, or from column x+1 in row y-1 or y+1.
                        M3Slot closeLeftSlot = GetSlotAtOffset(sortedSlots, x, y, 1, 0);
                        if (closeLeftSlot != null)
                        {
                            M3Slot farRightSlot = GetSlotAtOffset(sortedSlots, x, y, 2, 0);
                            if (CheckForSlotInteraction(closeLeftSlot, farRightSlot))
                            {
                                CheckPotentialSlotForCandidate(previousSlot, farRightSlot, currentSlot, candidates);
                            }
                            M3Slot upRightSlot = GetSlotAtOffset(sortedSlots, x, y, 1, -1);
                            if (CheckForSlotInteraction(closeLeftSlot, upRightSlot))
                            {
                                CheckPotentialSlotForCandidate(previousSlot, upRightSlot, currentSlot, candidates);
                            }
                            M3Slot downRightSlot = GetSlotAtOffset(sortedSlots, x, y, 1, 1);
                            if (CheckForSlotInteraction(closeLeftSlot, downRightSlot))
                            {
                                CheckPotentialSlotForCandidate(previousSlot, downRightSlot, currentSlot, candidates);
                            }
                        }
                    }
                }
                if (lastPreviousSlot != null)
                {
                    // The current slot matches the one at x-2, which leaves a split pair with a
                    // gap at x-1. The gap can only be filled from column x-1 in the rows above or
                    // below, because the same-row neighbours are the pair itself.
                    if (DoSlotsMatch(currentSlot, lastPreviousSlot))
                    {
                        M3Slot middleSlot = GetSlotAtOffset(sortedSlots, x, y, -1, 0);
                        if (middleSlot != null)
                        {
                            M3Slot additionalUpSlot = GetSlotAtOffset(sortedSlots, x, y, -1, -1);
                            if (CheckForSlotInteraction(middleSlot, additionalUpSlot))
                            {
                                // The slot at x-2 is passed as the partner to compare against.
                                // Current is passed as the second partner for the candidate.
                                CheckPotentialSlotForCandidate(lastPreviousSlot, additionalUpSlot, currentSlot, candidates);
                            }
                            M3Slot additionalDownSlot = GetSlotAtOffset(sortedSlots, x, y, -1, 1);
                            if (CheckForSlotInteraction(middleSlot, additionalDownSlot))
                            {
                                CheckPotentialSlotForCandidate(lastPreviousSlot, additionalDownSlot, currentSlot, candidates);
                            }
                        }
                    }
                }

                // Shifting the history by one column here keeps lastPreviousSlot two cells behind
                // the current slot on the next step.
                lastPreviousSlot = previousSlot;
                previousSlot = currentSlot;
            }
            // Resetting here also leaves both variables null when the column pass starts below.
            previousSlot = null;
            lastPreviousSlot = null;
        }
        // This pass mirrors the row pass with the axes swapped. Here previousSlot is at row y-1,
        // and the offsets move along y instead of x. The int loop variables widen to float when
        // passed to GetSlotAtOffset.
        for (int x = 0; x < boardDimensions.x; x++)
        {
            for (int y = 0; y < boardDimensions.y; y++)
            {
                M3Slot currentSlot = sortedSlots[y * (int)boardDimensions.x + x];
                if (previousSlot != null)
                {
                    if (DoSlotsMatch(currentSlot, previousSlot))
                    {
                        // The gap at y-2 can be filled from y-3 in the same column, or from the
                        // columns on either side at row y-2.
                        M3Slot farUpSlot = GetSlotAtOffset(sortedSlots, x, y, 0, -2);
                        if (farUpSlot != null)
                        {
                            M3Slot threeUpSlot = GetSlotAtOffset(sortedSlots, x, y, 0, -3);
                            if (CheckForSlotInteraction(farUpSlot, threeUpSlot))
                            {
                                CheckPotentialSlotForCandidate(previousSlot, threeUpSlot, currentSlot, candidates);
                            }
                            M3Slot upLeftSlot = GetSlotAtOffset(sortedSlots, x, y, -1, -2);
                            if (CheckForSlotInteraction(farUpSlot, upLeftSlot))
                            {
                                CheckPotentialSlotForCandidate(previousSlot, upLeftSlot, currentSlot, candidates);
                            }
                            M3Slot upRightSlot = GetSlotAtOffset(sortedSlots, x, y, 1, -2);
                            if (CheckForSlotInteraction(farUpSlot, upRightSlot))
                            {
                                CheckPotentialSlotForCandidate(previousSlot, upRightSlot, currentSlot, candidates);
                            }
                        }
                        // The slot at offset (0, 1) is the gap past the pair. It can be filled
                        // from y+2 or from either side at row y+1.
                        M3Slot closeUpSlot = GetSlotAtOffset(sortedSlots, x, y, 0, 1);
                        if (closeUpSlot != null)
                        {
                            M3Slot farDownSlot = GetSlotAtOffset(sortedSlots, x, y, 0, 2);
                            if (CheckForSlotInteraction(closeUpSlot, farDownSlot))
                            {
                                CheckPotentialSlotForCandidate(previousSlot, farDownSlot, currentSlot, candidates);
                            }
                            M3Slot downLeftSlot = GetSlotAtOffset(sortedSlots, x, y, -1, 1);
                            if (CheckForSlotInteraction(closeUpSlot, downLeftSlot))
                            {
                                CheckPotentialSlotForCandidate(previousSlot, downLeftSlot, currentSlot, candidates);
                            }
                            M3Slot downRightSlot = GetSlotAtOffset(sortedSlots, x, y, 1, 1);
                            if (CheckForSlotInteraction(closeUpSlot, downRightSlot))
                            {
                                CheckPotentialSlotForCandidate(previousSlot, downRightSlot, currentSlot, candidates);
                            }
                        }
                    }
                }
                if (lastPreviousSlot != null)
                {
                    if (DoSlotsMatch(currentSlot, lastPreviousSlot))
                    {
                        // This is a split vertical pair, current and y-2, with the gap at y-1. The
                        // gap can only be filled from the columns on either side.
                        M3Slot middleSlot = GetSlotAtOffset(sortedSlots, x, y, 0, -1);
                        if (middleSlot != null)
                        {
                            M3Slot additionalUpLeftSlot = GetSlotAtOffset(sortedSlots, x, y, -1, -1);
                            if (CheckForSlotInteraction(middleSlot, additionalUpLeftSlot))
                            {
                                CheckPotentialSlotForCandidate(lastPreviousSlot, additionalUpLeftSlot, currentSlot, candidates);
                            }
                            M3Slot additionalUpRightSlot = GetSlotAtOffset(sortedSlots, x, y, 1, -1);
                            if (CheckForSlotInteraction(middleSlot, additionalUpRightSlot))
                            {
                                CheckPotentialSlotForCandidate(lastPreviousSlot, additionalUpRightSlot, currentSlot, candidates);
                            }
                        }
                    }
                }

                lastPreviousSlot = previousSlot;
                previousSlot = currentSlot;
            }
            previousSlot = null;
            lastPreviousSlot = null;
        }

        // The last pass handles specials that pair with one neighbour instead of forming a line.
        // Slots that are not interactable are skipped entirely.
        for (int i = 0; i < sortedSlots.Length; i++)
        {
            M3Slot currentSlot = sortedSlots[i];
            if (!currentSlot.Interactable)
            {
                continue;
            }

            // The cell coordinates come back from the flat index. For example, index 19 on an
            // 8-wide board gives x = 19 % 8 = 3 and y = 19 / 8 = 2, using integer division before
            // the conversion to float.
            float x = i % (int)boardDimensions.x;
            float y = i / (int)boardDimensions.x;
            // A Super special can be paired with any interactable Basic neighbour, or with a Gold,
            // Platinum or Super neighbour.
            if (currentSlot.Type == M3Slot.SlotType.Special && currentSlot.SpecialType == M3Slot.SpecialSlotType.Super)
            {
                M3Slot upSlot = GetSlotAtOffset(sortedSlots, x, y, 0, 1);
                CheckPotentialSlotForSuperCandidate(upSlot, currentSlot, candidates);
                M3Slot downSlot = GetSlotAtOffset(sortedSlots, x, y, 0, -1);
                CheckPotentialSlotForSuperCandidate(downSlot, currentSlot, candidates);
                M3Slot rightSlot = GetSlotAtOffset(sortedSlots, x, y, 1, 0);
                CheckPotentialSlotForSuperCandidate(rightSlot, currentSlot, candidates);
                M3Slot leftSlot = GetSlotAtOffset(sortedSlots, x, y, -1, 0);
                CheckPotentialSlotForSuperCandidate(leftSlot, currentSlot, candidates);
            }
            else if (currentSlot.Type == M3Slot.SlotType.Special)
            {
                // Gold and Platinum specials only pair with Gold, Platinum or Super neighbours. A
                // Basic neighbour does not count for them.
                if (currentSlot.SpecialType == M3Slot.SpecialSlotType.Gold || currentSlot.SpecialType == M3Slot.SpecialSlotType.Platinum)
                {
                    M3Slot upSlot = GetSlotAtOffset(sortedSlots, x, y, 0, 1);
                    CheckPotentialSlotForGoldOrPlatinumCandidate(upSlot, currentSlot, candidates);
                    M3Slot downSlot = GetSlotAtOffset(sortedSlots, x, y, 0, -1);
                    CheckPotentialSlotForGoldOrPlatinumCandidate(downSlot, currentSlot, candidates);
                    M3Slot rightSlot = GetSlotAtOffset(sortedSlots, x, y, 1, 0);
                    CheckPotentialSlotForGoldOrPlatinumCandidate(rightSlot, currentSlot, candidates);
                    M3Slot leftSlot = GetSlotAtOffset(sortedSlots, x, y, -1, 0);
                    CheckPotentialSlotForGoldOrPlatinumCandidate(leftSlot, currentSlot, candidates);
                }
            }
        }
        
        return candidates;
    }

    /// <summary>
    /// Returns null when the shifted cell falls outside the board on either axis, so callers can
    /// probe beyond the edges freely. Otherwise it reads the row-major index. For example, (x 0, y
    /// 1) with offset (-1, 0) returns null rather than wrapping to the last cell of row 0.
    /// </summary>
    private M3Slot GetSlotAtOffset(M3Slot[] sortedSlots, float x, float y, int xOffset, int yOffset)
    {
        if (x + xOffset >= boardDimensions.x)
        {
            return null;
        }
        else if (x + xOffset < 0)
        {
            return null;
        }
        else if (y + yOffset >= boardDimensions.y)
        {
            return null;
        }
        else if (y + yOffset < 0)
        {
            return null;
        }

        return sortedSlots[(int)((y + yOffset) * boardDimensions.x + x + xOffset)];
    }

    /// <summary>
    /// Adds potentialSlot as a candidate only if it exists, is interactable and matches
    /// matchingSlot. The candidate records both matchingSlot and otherSlot as the slots it would
    /// line up with.
    /// </summary>
    private void CheckPotentialSlotForCandidate(M3Slot matchingSlot, M3Slot potentialSlot, M3Slot otherSlot, BetterList<CandidateMatch> candidates)
    {
        if (potentialSlot != null)
        {
            if (DoSlotsMatch(potentialSlot, matchingSlot))
            {
                if (potentialSlot.Interactable)
                {
                    AddCandidate(potentialSlot, candidates, matchingSlot, otherSlot);
                }
            }
        }
    }
    
    /// <summary>
    /// A Super candidate needs no colour match. Any interactable Basic neighbour qualifies, and so
    /// does an interactable Gold, Platinum or Super special. The Super slot is then recorded as the
    /// single partner.
    /// </summary>
    private void CheckPotentialSlotForSuperCandidate(M3Slot potentialSlot, M3Slot otherSlot, BetterList<CandidateMatch> candidates)
    {
        if (potentialSlot != null)
        {
            if (potentialSlot.Interactable && potentialSlot.Type == M3Slot.SlotType.Basic)
            {
                AddCandidate(potentialSlot, candidates, otherSlot);
            }
            else if (potentialSlot.Interactable && potentialSlot.Type == M3Slot.SlotType.Special)
            {
                if (potentialSlot.SpecialType == M3Slot.SpecialSlotType.Gold || potentialSlot.SpecialType == M3Slot.SpecialSlotType.Platinum || potentialSlot.SpecialType == M3Slot.SpecialSlotType.Super)
                {
                    AddCandidate(potentialSlot, candidates, otherSlot);
                }
            }
        }
    }
    
    /// <summary>
    /// Unlike the Super check, this one accepts special neighbours only: Gold, Platinum or Super,
    /// and they must be interactable.
    /// </summary>
    private void CheckPotentialSlotForGoldOrPlatinumCandidate(M3Slot potentialSlot, M3Slot otherSlot, BetterList<CandidateMatch> candidates)
    {
        if (potentialSlot != null)
        {
            if (potentialSlot.Interactable && potentialSlot.Type == M3Slot.SlotType.Special)
            {
                if (potentialSlot.SpecialType == M3Slot.SpecialSlotType.Gold || potentialSlot.SpecialType == M3Slot.SpecialSlotType.Platinum || potentialSlot.SpecialType == M3Slot.SpecialSlotType.Super)
                {
                    AddCandidate(potentialSlot, candidates, otherSlot);
                }
            }
        }
    }

    /// <summary>
    /// Duplicates are filtered with BetterList.Contains, so what counts as a repeat depends on the
    /// equality that CandidateMatch defines. The same move can be found from both ends of a pair.
    /// </summary>
    private void AddCandidate(M3Slot potentialSlot, BetterList<CandidateMatch> candidates, params M3Slot[] matchingSlots)
    {
        CandidateMatch candidate = new CandidateMatch(potentialSlot, matchingSlots);

        if (!candidates.Contains(candidate))
        {
            candidates.Add(candidate);
        }
    }

    /// <summary>
    /// Runs only when the scan finds no possible moves. It pauses the objective timer and then
    /// reshuffles the basic slots until a move exists or the attempt limit is reached. The
    /// RefreshSlots calls wrap the shuffling, with false before it and true after, and the timer is
    /// unpaused on every exit path.
    /// </summary>
    public IEnumerator CheckForSlotRefreshing()
    {
        int attempts = 0;
        // This also refreshes the shared currentCandidates that ShowHint picks from.
        currentCandidates = GetCandidateSlots();
        if (currentCandidates.size == 0)
        {
            ObjectiveController.Main.Paused = true;

            bool hasFire = false;
            BetterList<M3Slot> basicSlots = new BetterList<M3Slot>();
            for (int i = 0, iMax = slots.Length; i < iMax; ++i)
            {
                if (slots[i].Active && slots[i].Type == M3Slot.SlotType.Basic)
                {
                    basicSlots.Add(slots[i]);
                }
                // Active fire is recorded here because it decides, if shuffling fails, between a
                // fire warning and failing the level.
                if (slots[i].Active && slots[i].Type == M3Slot.SlotType.Conflict && slots[i].ConflictType == M3Slot.ConflictSlotType.Fire)
                {
                    hasFire = true;
                }
            }
            RefreshSlots(basicSlots, false);
            // The shuffle waits until the RefreshSlots(false) animations have finished.
            while (ShouldWaitForAnimations())
            {
                yield return new WaitForEndOfFrame();
            }

            while (currentCandidates.size == 0)
            {
                RandomizeBasicSlots(true);
                currentCandidates = GetCandidateSlots();
                // Because of the post-increment, the failure branch runs during the twelfth pass
                // through the loop, after that pass's randomize and rescan.
                if (attempts++ > 10)
                {
                    // The warning is shown only when fire is on the board and the level is not a
                    // clear-fire objective, meaning either the Clear objective or the Fire clear
                    // type is unset. In every other case the level fails.
                    if (hasFire && (!Puzzle.Main.Card.ObjectiveMask[(int)PuzzleObjective.Type.Clear] || !Puzzle.Main.Card.ClearTypeMask[(int)PuzzleObjective.ClearType.Fire]))
                    {
                        ObjectiveController.Main.WarningTooMuchFire();
                    }
                    else
                    {
                        ObjectiveController.Main.FailLevel(false);
                    }
                    break;
                }
            }

            RefreshSlots(basicSlots, true);

            ObjectiveController.Main.Paused = false;
        }
    }

    /// <summary>
    /// Clears a share of the active fire tiles, highest on screen first, by sending them through
    /// the normal board-clear pipeline as one match. The count is rounded up. For example, 5 fires
    /// with clearFactor 0.5 gives CeilToInt(2.5), so 3 are cleared. A factor of 0 still passes
    /// along an empty match.
    /// </summary>
    public void ClearFire(float clearFactor)
    {
        BetterList<M3Slot> fireSlots = new BetterList<M3Slot>();
        foreach (M3Slot slot in slots)
        {
            if (slot.Active)
            {
                if (slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Fire)
                {
                    fireSlots.Add(slot);
                }
            }
        }
        // The comparison is reversed, y compared with x, so the sort is by descending local y. The
        // first entries are then the highest tiles.
        fireSlots.Sort((x, y) => y.transform.localPosition.y.CompareTo(x.transform.localPosition.y));
        int slotsToClear = Mathf.CeilToInt(fireSlots.size * clearFactor);
        MatchInfo match = new MatchInfo();
        for (int i = 0; i < slotsToClear; ++i)
        {
            match.slots.Add(fireSlots[i]);
        }
        BetterList<MatchInfo> matches = new BetterList<MatchInfo>();
        matches.Add(match);
        StartCoroutine(ClearFire(matches));
    }

    /// <summary>
    /// Input is closed while the clears run. The fire loop volume is then updated for the fire
    /// count that remains.
    /// </summary>
    private IEnumerator ClearFire(BetterList<MatchInfo> matches)
    {
        mWaitingForInput = false;
        yield return StartCoroutine(PerformAllBoardClears(null, null, 1, matches));
        SetFireLoopVolume();
        mWaitingForInput = true;
    }

    /// <summary>
    /// The hint highlights the slot to move together with every partner slot stored in the
    /// candidate.
    /// </summary>
    private BetterList<M3Slot> FindHintSlotsForCandidate(CandidateMatch candidate)
    {
        BetterList<M3Slot> matchingSlots = new BetterList<M3Slot>();

        matchingSlots.Add(candidate.candidateSlot);
        foreach (M3Slot slot in candidate.otherSlots)
        {
            matchingSlots.Add(slot);
        }

        return matchingSlots;
    }

    /// <summary>
    /// Each VIP special that has an active Zombie conflict tile in any of its four directions
    /// starts a ping-pong scale pulse. StopVIPWiggles undoes this.
    /// </summary>
    private void WiggleVIPs()
    {
        foreach (M3Slot slot in slots)
        {
            if (slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.VIP)
            {
                M3Slot adjacentSlot = FindAdjacentSlot(slot, Vector3.left);
                CheckSlotAndWiggle(slot, adjacentSlot);
                adjacentSlot = FindAdjacentSlot(slot, Vector3.right);
                CheckSlotAndWiggle(slot, adjacentSlot);
                adjacentSlot = FindAdjacentSlot(slot, Vector3.up);
                CheckSlotAndWiggle(slot, adjacentSlot);
                adjacentSlot = FindAdjacentSlot(slot, Vector3.down);
                CheckSlotAndWiggle(slot, adjacentSlot);
            }
        }
    }

    private void CheckSlotAndWiggle(M3Slot slot, M3Slot adjacentSlot)
    {
        if (adjacentSlot != null && adjacentSlot.Type == M3Slot.SlotType.Conflict && adjacentSlot.ConflictType == M3Slot.ConflictSlotType.Zombie && adjacentSlot.Active)
        {
            // A pulse is not restarted while a TweenScale on the VIP is already enabled. Without
            // this check, a VIP with several zombie neighbours would have its tween begun again
            // once per neighbour.
            if (slot.GetComponent<TweenScale>() == null || !slot.GetComponent<TweenScale>().enabled)
            {
                TweenScale vipScaleTween = TweenScale.Begin(slot.gameObject, SWAP_TWEEN_DURATION, new Vector3(1.5f, 1.5f, 1f));
                vipScaleTween.method = UITweener.Method.EaseInOut;
                vipScaleTween.style = UITweener.Style.PingPong;
            }
        }
    }

    /// <summary>
    /// Stopping the tween alone could leave the VIP frozen partway through its scale, so the scale
    /// is reset to M3Slot.SLOT_SCALE.
    /// </summary>
    private void StopVIPWiggles()
    {
        foreach (M3Slot slot in slots)
        {
            if (slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.VIP)
            {
                slot.StopTween<TweenScale>();
                slot.transform.localScale = M3Slot.SLOT_SCALE;
            }
        }
    }

    /// <summary>
    /// Only one hint is shown at a time: currentHintSlots stays set until HideHint clears it. A
    /// fresh scan runs on each call, so the hint reflects the current board. An empty scan starts
    /// the reshuffle instead of showing a hint.
    /// </summary>
    private void ShowHint()
    {
        if (currentHintSlots == null && IsReadyToAnimate())
        {
            currentCandidates = GetCandidateSlots();
            if (currentCandidates.size == 0)
            {
                StartCoroutine(CheckForSlotRefreshing());
                return;
            }

            // Random.Range with int arguments excludes the upper bound, so every index from 0 to
            // size - 1 can be picked.
            CandidateMatch hintCandidate = currentCandidates[UnityEngine.Random.Range(0, currentCandidates.size)];
            currentHintSlots = FindHintSlotsForCandidate(hintCandidate);
            foreach (M3Slot slot in currentHintSlots)
            {
                // Each hinted slot pulses its sprite alpha toward 0.25 and back, repeating until
                // HideHint stops it.
                TweenSpriteAlpha hintTween = TweenSpriteAlpha.Begin(slot.gameObject, PULSE_DURATION, 0.25f);
                hintTween.method = UITweener.Method.Linear;
                hintTween.delay = 0f;
                hintTween.style = UITweener.Style.PingPong;
            }
        }
    }
    /// <summary>
    /// Alpha tweens are stopped on every slot, not just the hinted ones. Clearing currentHintSlots
    /// allows ShowHint to run again.
    /// </summary>
    private void HideHint()
    {
        foreach (M3Slot slot in slots)
        {
            slot.StopTween<TweenSpriteAlpha>();
        }
        currentHintSlots = null;
    }

    /// <summary>
    /// Any touch hides the hint and records lastSlotInputTime. If mUnpauseOnFirstMove is set, it is
    /// consumed here and the objective timer starts. In Hammer or Bodyguard mode, a single tap
    /// applies the power-up to the touched slot without a swap.
    /// </summary>
    private void OnStartInput(M3Slot slot)
    {
        lastSlotInputTime = DateTime.Now;
        HideHint();
        if (mUnpauseOnFirstMove)
        {
            mUnpauseOnFirstMove = false;
            ObjectiveController.Main.Paused = false;
        }

        // The Hammer refuses blacked-out tiles, Ingredient, VIP and Protector specials, and empty
        // or inactive slots.
        if (mPowerUpMode == PowerUp.Hammer)
        {
            if (BoardOverlayer.Main.SlotHasBlackoutTile(slot))
            {
                return;
            }
            else if (slot.Type == M3Slot.SlotType.Special && (slot.SpecialType == M3Slot.SpecialSlotType.Ingredient || slot.SpecialType == M3Slot.SpecialSlotType.VIP || slot.SpecialType == M3Slot.SpecialSlotType.Protector))
            {
                return;
            }
            else if (!slot.NonEmpty || !slot.Active)
            {
                return;
            }

            StartCoroutine(AnimateSlots(slot, null, PowerUp.Hammer));
        }
        else if (mPowerUpMode == PowerUp.Bodyguard)
        {
            if (BoardOverlayer.Main.SlotHasBlackoutTile(slot))
            {
                return;
            }
            else if (slot.Type == M3Slot.SlotType.Special && (slot.SpecialType == M3Slot.SpecialSlotType.Ingredient || slot.SpecialType == M3Slot.SpecialSlotType.VIP || slot.SpecialType == M3Slot.SpecialSlotType.Protector))
            {
                return;
            }
            else if (slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType != M3Slot.ConflictSlotType.Zombie)
            {
                return;
            }
            else if (!slot.NonEmpty || !slot.Active)
            {
                return;
            }

            StartCoroutine(AnimateSlots(slot, null, PowerUp.Bodyguard));
        }
    }

    /// <summary>
    /// Handles a swipe. It first applies tutorial restrictions, then refuses input while the board
    /// or the objective controller is busy. Finally it starts the swap if CheckForValidSwap accepts
    /// the two slots.
    /// </summary>
    private void OnSlotInput(M3Input.M3InputInfo input)
    {
        if (ObjectiveController.Main != null)
        {
            ObjectiveController.Main.awardedTimeBonus = false;
        }

        if (ObjectiveController.Main != null && ObjectiveController.Main.IsTutorial() && ObjectiveController.Main.IsTutorialStep())
        {
            // The same swap can be entered from either slot. The mirrored input, made from the
            // neighbour with the reversed direction, lets an allowed entry match in both cases.
            M3Input.M3InputInfo secondPossibleInput = null;
            M3Slot tutorialAdjacentSlot = FindAdjacentSlot(input.targetSlot, input.inputDirection);
            if (tutorialAdjacentSlot != null)
            {
                secondPossibleInput = new M3Input.M3InputInfo();
                secondPossibleInput.targetSlot = tutorialAdjacentSlot;
                secondPossibleInput.inputDirection = -input.inputDirection;
            }
            
            bool inputIsAllowed = false;
            if (BoardOverlayer.Main.SlotHasBlackoutTile(input.targetSlot))
            {
                inputIsAllowed = false;
            }
            else if (BoardOverlayer.Main.AllowedInputs.size > 0)
            {
                inputIsAllowed = false;
                foreach (M3Input.M3InputInfo allowedInput in BoardOverlayer.Main.AllowedInputs)
                {
                    if ((input.targetSlot == allowedInput.targetSlot && input.inputDirection == allowedInput.inputDirection) || (secondPossibleInput != null && secondPossibleInput.targetSlot == allowedInput.targetSlot && secondPossibleInput.inputDirection == allowedInput.inputDirection))
                    {
                        inputIsAllowed = true;
                        break;
                    }
                }
            }
            else
            {
                inputIsAllowed = true;
            }
            
            if (!inputIsAllowed)
            {
                return;
            }
        }

        // Input is dropped while animations run, or while the objective controller reports an
        // action lock, a wait for an NPC, madness in progress, or no time or turns left. It is
        // also dropped during the bonus cascade.
        if (ShouldWaitForAnimations() || (ObjectiveController.Main != null && (ObjectiveController.Main.ActionLock || ObjectiveController.Main.WaitForNPC || ObjectiveController.Main.MadnessStarted || !ObjectiveController.Main.HasTimeOrTurns())) || bonusCascading)
        {
            return;
        }
        
        M3Slot targetSlot = input.targetSlot;
        Vector2 inputDirection = input.inputDirection;

        M3Slot adjacentSlot = FindAdjacentSlot(targetSlot, inputDirection);

        if (CheckForValidSwap(targetSlot, adjacentSlot))
        {
            StartCoroutine(AnimateSlots(targetSlot, adjacentSlot, mPowerUpMode));
        }
    }

    /// <summary>
    /// Runs one move from start to finish: a plain swap, a Hammer hit or a Bodyguard placement. It
    /// then clears the board and closes the turn. mWaitingForInput stays false for the whole move.
    /// TriggerEndTurnCallback is reached on every path, including a rejected swap.
    /// </summary>
    private IEnumerator AnimateSlots(M3Slot targetSlot, M3Slot adjacentSlot, PowerUp powerMode = PowerUp.None)
    {
        mWaitingForInput = false;

        targetSlot.ScoreDisplay = true;
        BetterList<MatchInfo> matches = null;
        MatchInfo powerUpMatch = null;
        bool hammerUsed = false;
        bool bodyguardUsed = false;
        bool badSwap = false;
        if (powerMode == PowerUp.None)
        {
            SwapSlots(targetSlot, adjacentSlot, false);

            // Matches are only checked after the swap animation has settled.
            while (ShouldWaitForAnimations())
            {
                yield return new WaitForEndOfFrame();
            }

            matches = CheckForMatches(targetSlot, adjacentSlot);
        }
        else if (powerMode == PowerUp.Hammer)
        {
            // The Hammer turns the tapped slot into a one-slot match. That match is then cleared
            // through the special-matches argument below.
            powerUpMatch = new MatchInfo();
            powerUpMatch.slots.Add(targetSlot);

            ObjectiveController.Main.HammerUsed();
            hammerUsed = true;

            BoardAnimationController.Main.AddAnimation("bullet", targetSlot.transform.localPosition, 0.0f, true, "BoardAnimations", false);
            AudioController.Main.PlaySound("gunshot_glass_nozombie", false);
        }
        else if (powerMode == PowerUp.Bodyguard)
        {
            AnimateSlotClear(targetSlot, 0f);
            SpawnSpecialTile(M3Slot.SpecialSlotType.Protector, targetSlot);

            AudioController.Main.PlaySound("yup", false);

            ObjectiveController.Main.BodyguardUsed();
            bodyguardUsed = true;
        }

        // A move counts when it produced matches, when a power-up supplied a match, or when either
        // slot is one that IgnoreSwapRestrictions accepts.
        if ((matches != null && matches.size > 0) || powerUpMatch != null || IgnoreSwapRestrictions(targetSlot) || IgnoreSwapRestrictions(adjacentSlot))
        {
            if (IgnoreSwapRestrictions(targetSlot) || IgnoreSwapRestrictions(adjacentSlot))
            {
                ObjectiveController.Main.SpecialSwap = true;
            }

            // Power-up moves clear the board but do not use up a turn.
            if (ObjectiveController.Main != null && !hammerUsed && !bodyguardUsed)
            {
                ObjectiveController.Main.TurnTaken();
            }

            BoardOverlayer.Main.UnblackoutTiles();
            ++mTurnCount;
            BetterList<MatchInfo> specialMatches = null;
            if (powerUpMatch != null)
            {
                specialMatches = new BetterList<MatchInfo>();
                specialMatches.Add(powerUpMatch);
            }
            // Fire spreads only after all clears and cascades from this move have finished. Tiles
            // destroyed this turn therefore cannot catch fire.
            yield return StartCoroutine(PerformAllBoardClears(targetSlot, adjacentSlot, 1, specialMatches));
            SpreadFire();
        }
        else
        {
            // A swap that counted for nothing is swapped back, and the NPC battle below is
            // skipped.
            SwapSlots(targetSlot, adjacentSlot, true);
            badSwap = true;
        }

        mWaitingForInput = true;
        // The NPC battle only follows a plain swap that counted.
        if (!hammerUsed && !bodyguardUsed && !badSwap)
        {
            yield return StartCoroutine(ObjectiveController.Main.TriggerNPCBattle());
        }
        TriggerEndTurnCallback();
    }

    /// <summary>
    /// Sets the fire loop volume to the share of NonEmpty slots that are active fire. For example,
    /// 3 fire tiles on a board with 60 NonEmpty slots gives 0.05.
    /// </summary>
    public void SetFireLoopVolume()
    {
        int fireTiles = 0;
        int basicTiles = 0;
        foreach (M3Slot slot in slots)
        {
            if (slot.NonEmpty)
            {
                ++basicTiles;
            }
            if (slot.Active && slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Fire)
            {
                ++fireTiles;
            }
        }
        AudioController.Main.ScaleLoopVolume("fire_loop", (float)fireTiles / (float)basicTiles);
    }

    /// <summary>
    /// Pairs each water slot with a distinct random fire tile that is not already being cleared.
    /// Pairing stops when either list runs out, so 3 water slots against 2 fires gives two pairs.
    /// WaterDouseSlots then receives two lists of equal length in matching order.
    /// </summary>
    private void DouseFire(BetterList<M3Slot> waterSlots, BetterList<M3Slot> clearSlots)
    {
        BetterList<M3Slot> fireSlotList = new BetterList<M3Slot>();
        foreach (M3Slot slot in slots)
        {
            if (slot.Active && slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Fire && !clearSlots.Contains(slot))
            {
                fireSlotList.Add(slot);
            }
        }

        BetterList<M3Slot> actualWaterSlotList = new BetterList<M3Slot>();
        BetterList<M3Slot> fireSlotsToWater = new BetterList<M3Slot>();
        for (int i = 0; i < waterSlots.size && fireSlotList.size > 0; ++i)
        {
            int fireIndex = UnityEngine.Random.Range(0, fireSlotList.size);
            actualWaterSlotList.Add(waterSlots[i]);
            fireSlotsToWater.Add(fireSlotList[fireIndex]);
            // Removing the chosen fire tile ensures no fire tile is doused twice.
            fireSlotList.RemoveAt(fireIndex);
        }
        WaterDouseSlots(actualWaterSlotList, fireSlotsToWater);
    }

    /// <summary>
    /// Runs once per counted move. First every active fire tile collects its coloured Wood and Gas
    /// neighbours, then the ones without ice are converted. Because all neighbours are collected
    /// before any conversion, newly lit tiles do not spread further in the same call. A separate
    /// countdown can start fire on a board that has none.
    /// </summary>
    private void SpreadFire()
    {
        BetterList<M3Slot> adjacentSlotList = new BetterList<M3Slot>();
        Dictionary<M3Slot, bool> iceSlots = BoardOverlayer.Main.GetSlotsWithAttachType(AttachTile.Type.Ice);
        // hasFire reflects the board before spreading, and the spawn countdown below relies on it.
        bool hasFire = false;
        bool updateFireSound = false;
        foreach (M3Slot slot in slots)
        {
            if (slot.Active)
            {
                if (slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Fire)
                {
                    hasFire = true;
                    AdjacentBasicSlot(slot, adjacentSlotList, M3Slot.BasicSlotType.Wood, Vector3.up);
                    AdjacentBasicSlot(slot, adjacentSlotList, M3Slot.BasicSlotType.Wood, Vector3.down);
                    AdjacentBasicSlot(slot, adjacentSlotList, M3Slot.BasicSlotType.Wood, Vector3.left);
                    AdjacentBasicSlot(slot, adjacentSlotList, M3Slot.BasicSlotType.Wood, Vector3.right);
                    AdjacentBasicSlot(slot, adjacentSlotList, M3Slot.BasicSlotType.Gas, Vector3.up);
                    AdjacentBasicSlot(slot, adjacentSlotList, M3Slot.BasicSlotType.Gas, Vector3.down);
                    AdjacentBasicSlot(slot, adjacentSlotList, M3Slot.BasicSlotType.Gas, Vector3.left);
                    AdjacentBasicSlot(slot, adjacentSlotList, M3Slot.BasicSlotType.Gas, Vector3.right);
                }
            }
        }

        foreach (M3Slot slot in adjacentSlotList)
        {
            // Indexing the dictionary needs every collected slot to be a key, because indexing a
            // missing key in a Dictionary throws.
            if (!iceSlots[slot])
            {
                if (slot.BasicType == M3Slot.BasicSlotType.Wood || slot.BasicType == M3Slot.BasicSlotType.Gas)
                {
                    AnimateSlotClear(slot, 0f);
                }
                slot.Type = M3Slot.SlotType.Conflict;
                slot.ConflictType = M3Slot.ConflictSlotType.Fire;
                updateFireSound = true;
            }
        }

        if (Puzzle.Main.Card.FireSpawn)
        {
            if (!hasFire)
            {
                // -1 means the countdown is not armed. With FireSpawnInterval 3, consecutive
                // fire-free calls give 3, 2, 1, 0, and the fourth one spawns fire. An interval of
                // 0 spawns on the first fire-free call.
                if (mSpawnFireInterval == -1)
                {
                    mSpawnFireInterval = Puzzle.Main.Card.FireSpawnInterval;
                }
                else
                {
                    mSpawnFireInterval = Mathf.Max(mSpawnFireInterval - 1, 0);
                }
                if (mSpawnFireInterval == 0)
                {
                    BetterList<M3Slot> potentialFireSlots = new BetterList<M3Slot>();
                    foreach (M3Slot slot in slots)
                    {
                        if (slot.Active && slot.Coloured)
                        {
                            if (slot.BasicType == M3Slot.BasicSlotType.Wood || slot.BasicType == M3Slot.BasicSlotType.Gas)
                            {
                                if (!iceSlots[slot])
                                {
                                    potentialFireSlots.Add(slot);
                                }
                            }
                        }
                    }

                    // Up to FireSpawnCount distinct slots are set on fire, chosen at random from
                    // active, coloured, un-iced Wood or Gas slots. Fewer are chosen if there are
                    // not enough.
                    for (int i = 0; i < Puzzle.Main.Card.FireSpawnCount && potentialFireSlots.size > 0; ++i)
                    {
                        int index = UnityEngine.Random.Range(0, potentialFireSlots.size);
                        M3Slot slot = potentialFireSlots[index];
                        if (slot.BasicType == M3Slot.BasicSlotType.Gas || slot.BasicType == M3Slot.BasicSlotType.Wood)
                        {
                            AnimateSlotClear(slot, 0f);
                        }
                        slot.Type = M3Slot.SlotType.Conflict;
                        slot.ConflictType = M3Slot.ConflictSlotType.Fire;
                        updateFireSound = true;
                        potentialFireSlots.RemoveAt(index);
                    }
                    // After spawning, the countdown is disarmed so it starts again from the full
                    // interval. Any fire on the board also disarms it.
                    mSpawnFireInterval = -1;
                }
            }
            else
            {
                mSpawnFireInterval = -1;
            }
        }
        SetFireLoopVolume();
        if (updateFireSound)
        {
            AudioController.Main.PlaySound("fire_in", false);
        }
    }

    /// <summary>
    /// Adds the neighbour in the given direction if it is active, coloured, of the given basic type
    /// and not already listed. The check against the list keeps a slot that borders several fires
    /// from being converted twice.
    /// </summary>
    private void AdjacentBasicSlot(M3Slot fireSlot, BetterList<M3Slot> adjacentSlotList, M3Slot.BasicSlotType basicType, Vector3 direction)
    {
        M3Slot adjacentSlot = FindAdjacentSlot(fireSlot, direction);
        if (adjacentSlot != null && adjacentSlot.Active && adjacentSlot.Coloured && adjacentSlot.BasicType == basicType && !adjacentSlotList.Contains(adjacentSlot))
        {
            adjacentSlotList.Add(adjacentSlot);
        }
    }

    /// <summary>
    /// Repeats the bonus sequence while ActivateCascadeGems returns true. Each round resets the
    /// cascade multiplier, waits for animations, collapses and refills, and runs the clears with 2
    /// as the third argument. When no more rounds run, it reopens input, ends bonus cascading,
    /// marks madness as ended and closes the turn.
    /// </summary>
    private IEnumerator PostgameCascade()
    {
        while (ActivateCascadeGems())
        {
            ObjectiveController.Main.CascadeMultiplier = 1;
            yield return StartCoroutine(DelayedAction());
            while (ShouldWaitForAnimations())
            {
                yield return new WaitForEndOfFrame();
            }
            CollapseAndRefillSlots();
            while (ShouldWaitForAnimations())
            {
                yield return new WaitForEndOfFrame();
            }
            yield return StartCoroutine(PerformAllBoardClears(null, null, 2, null));
        }
        mWaitingForInput = true;
        bonusCascading = false;
        ObjectiveController.Main.MadnessEnded = true;
        TriggerEndTurnCallback();
    }

    /// <summary>
    /// Input is closed before the crucibles are created, so no swap can start during the cascade.
    /// </summary>
    public void TriggerPostgameCascade(int numBonusTiles)
    {
        mWaitingForInput = false;
        StartCoroutine(StartPostgameCascade(numBonusTiles));
    }

    /// <summary>
    /// The cascade is started only after the CreateCrucibles coroutine completes. PostgameCascade
    /// is not awaited here.
    /// </summary>
    private IEnumerator StartPostgameCascade(int numBonusTiles)
    {
        yield return StartCoroutine(CreateCrucibles(numBonusTiles));
        StartCoroutine(PostgameCascade());
    }
}
