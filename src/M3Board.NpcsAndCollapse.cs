/*
 * Runs the board's non-player actors and the clear-and-collapse cycle that follows a move. Zombies
 * head for the nearest ingredient, VIP or protector or wander on a timed course. Bosses fire timed
 * attacks that turn random slots into zombies, freeze them or ignite them. Protectors shoot the
 * nearest active zombie or boss in range and send those hits into a cascade as one-slot matches.
 * PerformAllBoardClears drives a cascade as a coroutine: it clears matches, waits for animations,
 * collapses and refills, runs queued detonations, and repeats while new matches appear; collapse
 * builds one grid of CollapseNode cells per call, moves slot references down and diagonally until
 * nothing changes, and turns the recorded node paths into fall animations.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;

/////////////////////////////////////////////////////////////////////////////////////
///
///    Name: M3Board
///    Description: Contains and manipulates an array that handles actions and checks
///    matches and collapses.
///
/////////////////////////////////////////////////////////////////////////////////////

public partial class M3Board : MonoBehaviour
{
    /// <summary>
    /// Zombie AI thingy
    /// </summary>
    private M3Slot AttemptZombieMove(M3Slot zombie)
    {
        // Picks a heading and tries at most four cells, turning clockwise after each blocked one,
        // so four failures leave the zombie facing its starting way. Returns the slot it moved
        // into. If every try is blocked it returns the last candidate checked, which may be null.
        // A stunned armored zombie returns the slot it faced without moving.
        M3Slot chosenSlot = null;
        // A survivor anywhere on the board overrides wandering: the zombie steers toward the
        // nearest one, and its DirectionDuration is not counted down on that turn.
        M3Slot nearestSurvivor = GetNearestSurvivor(zombie);
        if (nearestSurvivor != null)
            MoveToSurvivor(zombie, nearestSurvivor);
        else
        {
            // Without a survivor the heading is kept until DirectionDuration reaches zero; e.g. a
            // duration of 3 is decremented to 2 and then 1 on the next two calls, and
            // SetZombieCourse runs on the third.
            if (--zombie.DirectionDuration <= 0)
                zombie.SetZombieCourse();
        }

        for (int attempts = 0; attempts < 4; attempts++)
        {
            // Each heading maps to one unit vector for FindAdjacentSlot: north is up, south is
            // down, east is right, and anything else, including West, falls to left.
            if (zombie.Direction == HordeSpawnTile.Direction.North)
                chosenSlot = FindAdjacentSlot(zombie, Vector3.up);
            else if (zombie.Direction == HordeSpawnTile.Direction.South)
                chosenSlot = FindAdjacentSlot(zombie, Vector3.down);
            else if (zombie.Direction == HordeSpawnTile.Direction.East)
                chosenSlot = FindAdjacentSlot(zombie, Vector3.right);
            else
                chosenSlot = FindAdjacentSlot(zombie, Vector3.left);

            // Armored zombies are handled on every attempt. A stun is spent instead of moving,
            // which ends the turn with the stun cleared; otherwise the armor animation replays and
            // Immune is set to 1 before the target is tested.
            if (zombie.ZombieType == HordeSpawnTile.ZombieType.Armored)
            {
                if (zombie.SlotMobStatus == M3Slot.MobStatus.Stunned)
                {
                    zombie.SlotMobStatus = M3Slot.MobStatus.None;
                    break;
                }

                zombie.PlayAnimation("zombie_armored", "SlotAnimations");
                zombie.Immune = 1;
            }

            // A target is blocked when it is missing, empty, inactive, a boss, or held by a prison
            // or ice overlay. A conflict of the crate, debris, zombie, wound or vault kind also
            // blocks it, while other conflict kinds, such as fire, can be entered.
            if (chosenSlot == null || !chosenSlot.NonEmpty || !chosenSlot.Active || (
                chosenSlot.Type == M3Slot.SlotType.Conflict && (
                chosenSlot.ConflictType == M3Slot.ConflictSlotType.Crate ||
                chosenSlot.ConflictType == M3Slot.ConflictSlotType.Debris ||
                chosenSlot.ConflictType == M3Slot.ConflictSlotType.Zombie ||
                chosenSlot.ConflictType == M3Slot.ConflictSlotType.Wound ||
                chosenSlot.ConflictType == M3Slot.ConflictSlotType.Vault)) ||
                chosenSlot.IsBoss ||
                (BoardOverlayer.Main != null && BoardOverlayer.Main.HasJointTile(chosenSlot, AttachTile.Type.Prison)) || 
                (BoardOverlayer.Main != null && BoardOverlayer.Main.HasJointTile(chosenSlot, AttachTile.Type.Ice))
                )
            {
                // Clockwise turn from north to east, south, west and back to north; the next
                // attempt then looks at the neighbour in the new heading.
                if (zombie.Direction == HordeSpawnTile.Direction.North)
                    zombie.Direction = HordeSpawnTile.Direction.East;
                else if (zombie.Direction == HordeSpawnTile.Direction.East)
                    zombie.Direction = HordeSpawnTile.Direction.South;
                else if (zombie.Direction == HordeSpawnTile.Direction.South)
                    zombie.Direction = HordeSpawnTile.Direction.West;
                else if (zombie.Direction == HordeSpawnTile.Direction.West)
                    zombie.Direction = HordeSpawnTile.Direction.North;
                continue;
            }
            else
            {
                // MoveIntoSlot is reached only for an open target, and the loop ends right after
                // it, so a zombie moves at most one cell per call.
                MoveIntoSlot(zombie, chosenSlot);
                break;
            }
        }        

        return chosenSlot;
    }

	//==============================================================
	// Boss Methods
	//==============================================================
	public IEnumerator CheckBossAttacks()
    {
		// One candidate list per attack kind is kept for the whole pass and handed to the helper
		// by ref, so whatever the helper stores there for one boss carries to the next boss using
		// the same attack in this pass.
		BetterList<M3Slot> validSpawnZombieTargets = null;
		BetterList<M3Slot> validCastIceTargets = null;
		BetterList<M3Slot> validCastFireTargets = null;

        foreach (M3Slot slot in slots) {

            // BossAttackTick is called only for active boss conflict slots because of
            // short-circuit evaluation; only slots where it returns true attack this turn.
            if (slot.Active && slot.Type == M3Slot.SlotType.Conflict && 
                slot.ConflictType == M3Slot.ConflictSlotType.Boss && slot.BossAttackTick()) {
                slot.DoBossAttackAnimation();

                // hardcoded rock zombie down below overlay
                if (slot.BossType == M3Slot.BossEnemyType.Tank) {
                    // Tank bosses play the rock animation on their own slot, and only when a slot
                    // exists directly below them.
                    M3Slot slotBelow = FindAdjacentSlot(slot, Vector3.down);
                    if (slotBelow != null) {
                        AnimateSlot(slot, "boss_zombie_rocks", 0f, "BossAnimations", false);
                    }
                }

                // hardcoded zombie spawning
                if (slot.BossAttack == M3Slot.BossAttackType.SpawnZombies) {
                    // Each attack asks its helper for GetBossAttackCount targets. BossTargetSlots
                    // then links the boss to the slots that came back, and the camera shakes for
                    // the same tween duration.
                    var transformedSlots = TransformRandomSlotsIntoZombies(slot.GetBossAttackCount(), BOSS_TARGET_TWEEN_DURATION, ref validSpawnZombieTargets);
                    BossTargetSlots(slot, transformedSlots);
                    M3Camera.Main.Shake(BOSS_TARGET_TWEEN_DURATION, 0.5f);
                }

                //hardcoded freeze slots
				else if (slot.BossAttack == M3Slot.BossAttackType.CastIce) {
					var frozenSlots = FreezeRandomSlots(slot.GetBossAttackCount(), BOSS_TARGET_TWEEN_DURATION, ref validCastIceTargets);
					BossTargetSlots(slot, frozenSlots);
					M3Camera.Main.Shake(BOSS_TARGET_TWEEN_DURATION, 0.5f);
				} else if (slot.BossAttack == M3Slot.BossAttackType.CastFire) {
					var ignitedSlots = IgniteRandomSlots(slot.GetBossAttackCount(), BOSS_TARGET_TWEEN_DURATION, ref validCastFireTargets);
					BossTargetSlots(slot, ignitedSlots);
					M3Camera.Main.Shake(BOSS_TARGET_TWEEN_DURATION, 0.5f);
				}

				// The sound and the stagger delay follow every attacking boss, so three attackers
				// make the pass wait three times BOSS_STAGGER_DELAY before the refresh check.
				AudioController.Main.PlaySound("boss_attack", false);
                yield return new WaitForSeconds(BOSS_STAGGER_DELAY);
            }
        }

        // The refresh check runs once after all bosses, even when none attacked.
        yield return StartCoroutine(CheckForSlotRefreshing());
    }

    public Dictionary<M3Slot, M3Slot> GetProtectorTargets(float range = 255f)
    {
        // Every protector on the board becomes a key with a null target, so callers also see the
        // protectors that end up without a target.
        Dictionary<M3Slot, M3Slot> protectorsWithTargets = new Dictionary<M3Slot, M3Slot>();

        M3Slot[] _slots = GetSlotsSortedByPosition();

        for (int x = 0; x < _slots.Length; x++)
        {
            if (_slots[x].Type == M3Slot.SlotType.Special && _slots[x].SpecialType == M3Slot.SpecialSlotType.Protector)
                protectorsWithTargets.Add(_slots[x], null);
        }

        // The keys are copied to an array first so that values can be assigned while looping over
        // the protectors.
        M3Slot[] copyProtectorsList = new M3Slot[protectorsWithTargets.Count];
        protectorsWithTargets.Keys.CopyTo(copyProtectorsList, 0);
        foreach (M3Slot protector in copyProtectorsList)
        {
            M3Slot nearbyZombie = GetNearestZombie(protector, range);
            // Tapped protectors keep a null target. The others get the nearest active zombie or
            // boss within range, measured in the same local units as the slot positions.
            if (nearbyZombie != null && protector.SlotMobStatus != M3Slot.MobStatus.Tapped)
                protectorsWithTargets[protector] = nearbyZombie;
        }

        return protectorsWithTargets;
    }

    public void ProtectorsAction(M3Slot specificProtector = null, float range = 255f)
    {
        // Protectors alternate between shooting and reloading across calls. An untapped one with a
        // target shoots and becomes Tapped, a tapped one reloads and returns to None, and an
        // untapped one with no target does nothing.
        Dictionary<M3Slot, M3Slot> protectorsWithTargets = GetProtectorTargets(range);
        // Every shot of this action is cleared in one cascade, so input comes back once all are done.
        BetterList<MatchInfo> gunMatches = new BetterList<MatchInfo>();

        foreach (M3Slot protector in protectorsWithTargets.Keys)
        {
            // When specificProtector is given, only that protector acts, though targets are still
            // computed for all of them.
            if (specificProtector != null && specificProtector != protector)
                continue;

            M3Slot zombie = protectorsWithTargets[protector];
            if (zombie != null && protector.SlotMobStatus != M3Slot.MobStatus.Tapped) {
                protector.PlayAnimation("protector_shoot", "SlotAnimations");
                protector.SlotMobStatus = M3Slot.MobStatus.Tapped;

                BetterList<M3Slot> hazardSlots = new BetterList<M3Slot>();
                hazardSlots.Add(zombie);

                // BodyguardAttack is called on the pair before the one-slot MatchInfo built below
                // sends the zombie into the cascade as if it had been matched.
                BodyguardAttack(protector, zombie);
                BoardAnimationController.Main.AddAnimation(
                    "protector_hit",
                    zombie.transform.localPosition,
                    0f,
                    true,
                    "BoardAnimations",
                    false
                );

                MatchInfo gunMatch = new MatchInfo();
                gunMatch.slots.Add(zombie);
                gunMatches.Add(gunMatch);
            }
            else if (protector.SlotMobStatus == M3Slot.MobStatus.Tapped) {
                BoardAnimationController.Main.AddAnimation("reloading", protector.transform.localPosition, 0f, true, "BoardAnimations", false);
                AudioController.Main.PlayTileSound(M3Slot.BasicSlotType.Ammo);
                protector.SlotMobStatus = M3Slot.MobStatus.None;
            }
        }

        // No cascade starts when nobody fired, so a call made only of reloads leaves the input
        // state alone.
        if (gunMatches.size > 0) StartCoroutine(ProtectorCascade(gunMatches));
    }

	/// <summary>
	/// Runs the shots as special matches with cascade multiplier 1 and no swap slots, and blocks
	/// input until every clear, collapse and detonation that follows is done.
	/// </summary>
	public IEnumerator ProtectorCascade(BetterList<MatchInfo> matches)
	{
        mWaitingForInput = false;

        yield return StartCoroutine(PerformAllBoardClears(null, null, 1, matches));

        // These resets run only after the clears finish: input returns, bonus cascading ends, the
        // per-turn gem flag is cleared, and the zombie objective is checked against the settled
        // board.
        mWaitingForInput = true;
		bonusCascading = false;
		ObjectiveController.Main.GemsClearedThisTurn = false;
        ObjectiveController.Main.CheckZombieObjective();
	}

    /// <summary>
    /// Divides wounds by interactable slots as floats; e.g. 6 wounds over 30 clean tiles gives 0.2.
    /// With no interactable slots the division yields Infinity, or NaN when there are no wounds
    /// either, rather than throwing.
    /// </summary>
    public float WoundBoardRatio()
    {
        float woundTiles = GetNumWoundTiles();
        float cleanTiles = GetNumCleanTiles();
        return woundTiles / cleanTiles;
    }

    /// <summary>
    /// Counts wound conflicts whether or not the slot is Active, unlike GetNumZombies.
    /// </summary>
    public int GetNumWoundTiles()
    {
        M3Slot[] _slots = GetSlotsSortedByPosition();
        int woundCount = 0;

        for (int x = 0; x < _slots.Length; x++)
        {
            if (_slots[x].Type == M3Slot.SlotType.Conflict && _slots[x].ConflictType == M3Slot.ConflictSlotType.Wound)
                woundCount++;
        }
        return woundCount;
    }

    public int GetNumZombies()
    {
        M3Slot[] _slots = GetSlotsSortedByPosition();
        int count = 0;

        for (int x = 0; x < _slots.Length; x++)
        {
            if (_slots[x].Type == M3Slot.SlotType.Conflict && _slots[x].ConflictType == M3Slot.ConflictSlotType.Zombie && _slots[x].Active)
                count++;
        }
        return count;
    }

    /// <summary>
    /// Clean here means any slot whose Interactable is true, whatever its type.
    /// </summary>
    public int GetNumCleanTiles()
    {
        M3Slot[] _slots = GetSlotsSortedByPosition();
        int cleanCount = 0;

        for (int x = 0; x < _slots.Length; x++)
        {
            if (_slots[x].Interactable)
                cleanCount++;
        }
        return cleanCount;
    }

    public int GetNumFireTiles()
    {
        // Only active fire conflicts count; this reads the slots field directly without sorting,
        // which does not change a count.
        return slots.Count(s => s.Active && s.Type == M3Slot.SlotType.Conflict && s.ConflictType == M3Slot.ConflictSlotType.Fire);
	}

    public int GetNumIceTiles()
    {
        // Ice is an attach tile on the overlayer rather than a slot type, so the count comes from
        // BoardOverlayer.Main's attach tiles.
        int iceCount = 0;

        foreach (AttachTile tile in BoardOverlayer.Main.AttachTiles)
        {
            if (tile.AttachType == AttachTile.Type.Ice)
                iceCount++;
        }

        return iceCount;
    }

    public int GetNumSurvivors()
    {
        // Survivors are the ingredient, VIP and protector specials, the same set
        // GetNearestSurvivor searches; Active is not checked.
        M3Slot[] _slots = GetSlotsSortedByPosition();

        int count = 0;
        for (int x = 0; x < _slots.Length; x++)
        {
            if (_slots[x].Type == M3Slot.SlotType.Special &&
                ((_slots[x].SpecialType == M3Slot.SpecialSlotType.Ingredient)
                || (_slots[x].SpecialType == M3Slot.SpecialSlotType.VIP)
                || (_slots[x].SpecialType == M3Slot.SpecialSlotType.Protector)))
            {
                count++;
            }
        }
        return count;
    }

    private M3Slot GetNearestSurvivor(M3Slot origin)
    {
        // Uses straight-line distance between local x and y positions. Ties keep the earlier slot
        // in sorted order, because only a strictly smaller distance replaces the target, and null
        // is returned when no survivor exists.
        M3Slot target = null;
        M3Slot[] _slots = GetSlotsSortedByPosition();
        float dis = float.MaxValue;

        for (int x = 0; x < _slots.Length; x++)
        {
            if (_slots[x].Type == M3Slot.SlotType.Special &&
                ((_slots[x].SpecialType == M3Slot.SpecialSlotType.Ingredient)
                || (_slots[x].SpecialType == M3Slot.SpecialSlotType.VIP) 
                || (_slots[x].SpecialType == M3Slot.SpecialSlotType.Protector)))
            {
                float tempDis = Vector2.Distance(new Vector2(origin.transform.localPosition.x, origin.transform.localPosition.y),
                             new Vector2(_slots[x].transform.localPosition.x, _slots[x].transform.localPosition.y));
                if (tempDis < dis)
                {
                    target = _slots[x];
                    dis = tempDis;
                }
            }
        }
        return target;
    }

    private M3Slot GetNearestZombie(M3Slot origin, float range = 255f)
    {
        // Inactive slots are skipped and bosses count alongside zombies, which is how protectors
        // can target bosses.
        M3Slot target = null;
        M3Slot[] _slots = GetSlotsSortedByPosition();
        float dis = float.MaxValue;

        for (int x = 0; x < _slots.Length; x++)
        {

            if (!_slots[x].Active)
                continue;

            if ((_slots[x].Type == M3Slot.SlotType.Conflict && _slots[x].ConflictType == M3Slot.ConflictSlotType.Zombie) ||
                _slots[x].IsBoss)
            {
                float tempDis = Vector2.Distance(new Vector2(origin.transform.localPosition.x, origin.transform.localPosition.y),
                             new Vector2(_slots[x].transform.localPosition.x, _slots[x].transform.localPosition.y));
                if (tempDis < dis)
                {
                    target = _slots[x];
                    dis = tempDis;
                }
            }
        }

        // Range is tested only against the nearest candidate, which settles it for all candidates.
        // With no candidates dis stays at float.MaxValue and target stays null, so null comes back
        // either way.
        if (dis <= range)
            return target;
        else
            return null;
    }

    private void MoveToSurvivor(M3Slot zombie, M3Slot survivor)
    {
        // Random.Range with integers excludes the upper bound, giving 0 to 98. The 50 even values
        // choose the horizontal axis and the 49 odd ones the vertical, so horizontal wins slightly
        // more often. If the survivor shares the chosen coordinate, the heading is left as it was.
        if (UnityEngine.Random.Range(0, 99) % 2 == 0)
        {
            if (survivor.transform.localPosition.x < zombie.transform.localPosition.x)
                zombie.Direction = HordeSpawnTile.Direction.West;
            else if (survivor.transform.localPosition.x > zombie.transform.localPosition.x)
                zombie.Direction = HordeSpawnTile.Direction.East;
        }
        else
        {
            if (survivor.transform.localPosition.y < zombie.transform.localPosition.y)
                zombie.Direction = HordeSpawnTile.Direction.South;
            else if (survivor.transform.localPosition.y > zombie.transform.localPosition.y)
                zombie.Direction = HordeSpawnTile.Direction.North;
        }
    }

    private void NpcBrushClear(M3Slot slot)
    {
        // Null is ignored. Only ingredient, VIP and protector specials lose their joint overlay
        // tile; other slots are untouched.
        if (slot == null) return;
        if ((slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.Ingredient)
            || (slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.VIP)
            || (slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.Protector))
        {
            BoardOverlayer.Main.RemoveJointTile(slot);
        }
    }

    BetterList<M3Slot> RepeatingSlots(BetterList<BetterList<M3Slot>> slotLists)
    {
        // Collects each slot found in two or more of the lists, once each and in the order first
        // found; e.g. lists {A,B}, {B,C} and {C} give B then C. A slot repeated inside a single
        // list does not count, and fewer than two lists give an empty result.
        BetterList<M3Slot> duplicates = new BetterList<M3Slot>();
        for (int i = 0; i < slotLists.size - 1; i++)
        {
            for (int j = i + 1; j < slotLists.size; j++)
            {
                for (int a = 0; a < slotLists[i].size; a++)
                {
                    for (int b = 0; b < slotLists[j].size; b++)
                    {
                        if (slotLists[i][a] == slotLists[j][b] && !duplicates.Contains(slotLists[i][a]))
                            duplicates.Add(slotLists[i][a]);
                    }
                }
            }
        }

        return duplicates;
    }

	#region Collapse
	/// <summary>
	/// Resolves a move completely. The first pass uses matches around the two given slots plus any
	/// special matches, each later pass rechecks the whole board, and the loop repeats until a
	/// check finds nothing.
	/// </summary>
	IEnumerator PerformAllBoardClears (M3Slot targetSlot = null, M3Slot adjacentSlot = null, int initialCascadeMultiplier = 1, BetterList<MatchInfo> specialMatches = null)
	{
		BetterList<MatchInfo> matches = CheckForMatches (targetSlot, adjacentSlot);

		// combine "match" slots with special match slots (which would be handled completely differently)
		if (specialMatches != null)
		{
			foreach (MatchInfo match in specialMatches)
			{
				// Special matches are appended after the regular ones, so their callbacks and logs
				// run last in the first pass.
				matches.Add (match);
			}
		}

		// The multiplier rises after every collapse and every detonation round; starting from 1,
		// the first clear runs at 1, a detonation round after it runs at 2, and the next match
		// pass runs at 3.
		ObjectiveController.Main.CascadeMultiplier = initialCascadeMultiplier;

		//perform all necessary collapsing actions for this initial match
		do
		{
			//each match triggers a callback and a log
			foreach (MatchInfo match in matches)
			{
				TriggerMatchCallback(match);
				LogMatch(match);
			}

			//first clear all of our matches (actual removal, detonations, affliction removals, etc. will happen in callbacks or FinalizeMatchClear()
			yield return StartCoroutine (ClearMatches (matches, targetSlot, adjacentSlot));

			//wait until all animations are done
			while (ShouldWaitForAnimations())
			{
				yield return new WaitForEndOfFrame ();
			}

			//collapse the slots
			CollapseAndRefillSlots();

			//wait until collapses are done before we check for new matches
			while (ShouldWaitForAnimations())
			{
				yield return new WaitForEndOfFrame ();
			}

			//after everything is cleaned up, if any afflictions were set to detonate, start them up now
            AddMiscellaneousDetonations();

			//now set the cascade multiplier up again so repeat cascades cause damage
			ObjectiveController.Main.CascadeMultiplier++;

			//only do the delay stuff if we have detonations to process (this will trigger any repeating cascades)
			while (delayedDetonationSlots.size > 0)
            {
                // The animatedSlots field is cleared before each detonation round; it is a
                // different list from the local one built in CollapseAndRefillSlots.
                animatedSlots.Clear();

				//perform the delayed detonations
				yield return StartCoroutine (DelayedAction ());

				//wait until all animations are done for the detonation
				while (ShouldWaitForAnimations())
				{
					yield return new WaitForEndOfFrame ();
				}

				//collapse the slots again
				CollapseAndRefillSlots();

				//wait again
				while (ShouldWaitForAnimations())
				{
					yield return new WaitForEndOfFrame ();
				}

                AddMiscellaneousDetonations();

                //now set the cascade multiplier up, again
				ObjectiveController.Main.CascadeMultiplier++;
			}

			//wait until animations are done again to make sure refreshes are complete
			do
			{
				// This loop always yields at least one frame before reading
				// ShouldWaitForAnimations, even when nothing is animating.
				yield return new WaitForEndOfFrame ();
			}
			while (ShouldWaitForAnimations());

			// Later passes check the whole board with no target or adjacent slot.
			matches = CheckForMatches();					
		}
		while (matches.size > 0);

		// Slot refreshing is checked once, after the board has fully settled.
		yield return StartCoroutine (CheckForSlotRefreshing ());
	}
    /// <summary>
    /// Queues every active ghost special, and every active vault whose VaultHits has reached the
    /// length of VaultDispersion, skipping slots already queued so none is listed twice; e.g. a
    /// vault with a three-entry dispersion is queued once it has taken three hits.
    /// </summary>
    private void AddMiscellaneousDetonations() {
        foreach (M3Slot slot in slots) {
            if (!slot.Active)
                continue;

            //check for any ghost gems
            if (slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.Ghost && !delayedDetonationSlots.Contains(slot))
                delayedDetonationSlots.Add(slot);

            if (slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Vault)
                if (slot.VaultHits >= slot.VaultDispersion.Length && !delayedDetonationSlots.Contains(slot))
                    delayedDetonationSlots.Add(slot);
        }
    }

	void CollapseAndRefillSlots ()
	{
        // Nodes and paths start null, are built on the first pass and then reused, so each slot's
        // path collects its vertical and diagonal steps from all passes in order.
        BetterList<BetterList<CollapseNode>> nodes = null;
		System.Collections.Generic.Dictionary<M3Slot, CollapsePath> paths = null;
		bool changeOccurred = true;
		
		// Passes repeat until neither vertical nor diagonal movement changes anything, because a
		// diagonal slide can open a cell that only the next vertical pass fills.
		while (changeOccurred)
		{
			changeOccurred = false;

			// Links are rebuilt on every pass because slots have moved between nodes.
			GenerateCollapseNodes(ref nodes);

			bool verticalChange = CollapseSlotsVertically (nodes, ref paths);
			bool diagonalChange = CollapseSlotsDiagonally(nodes, paths);

			changeOccurred = verticalChange || diagonalChange;
		}

		BetterList<M3Slot> animatedSlots = new BetterList<M3Slot> ();
		BetterList<Vector3[]> animatedPaths = new BetterList<Vector3[]> ();
		BetterList<M3Slot> fireToIceSlots = new BetterList<M3Slot>();

		foreach (M3Slot slot in paths.Keys)
		{
			// Slots that neither fell nor were refilled have empty paths and are not animated.
			if (paths [slot].nodes.size == 0)
				continue;

			// A slot that passed through two nodes gets a three-point path: its current position,
			// then each node position in order. For a refilled slot the first point is the spawn
			// point above its column.
			Vector3[] pathFromSlotToRefill = new Vector3[paths [slot].nodes.size + 1];
			//first element is always going to be the original position of that slot (i.e. where it's coming from)
			pathFromSlotToRefill [0] = slot.transform.localPosition;							
			for (int i = 0; i < paths [slot].nodes.size; i++)
			{
				//start adding path behind the first element
				pathFromSlotToRefill [i + 1] = paths [slot].nodes[i].position;

                // Coloured water slots, and every slot while delayed detonations are queued, still
                // get their full path but are never added to fireToIceSlots.
                if ((slot.Coloured && slot.BasicType == M3Slot.BasicSlotType.Water) 
                    || delayedDetonationSlots.size > 0)
                    continue;

				// A slot is listed once if any node on its path was marked as fire when the nodes
				// were built.
				if (paths [slot].nodes [i].isFire && 
				    !fireToIceSlots.Contains (slot)) {
					fireToIceSlots.Add (slot);
				}
			}

			animatedSlots.Add (slot);
			animatedPaths.Add (pathFromSlotToRefill);
		}

		if (animatedSlots.size > 0)
		{
			//assign a falldown animation (either a regular or weak fall) and cascade delay based on travel distance
			AssignDropAudio (animatedSlots, animatedPaths);

			// How far will it go?
			CollapseSlots (animatedSlots, animatedPaths, fireToIceSlots);
		}
	}

    /// <summary>
    /// Nodes are created once per collapse from the column-sorted slots. Each records its cell's
    /// fixed position, the slot it starts with, and whether that slot was an active fire conflict
    /// at that moment; isFire is not updated later as slots move.
    /// </summary>
    void GenerateCollapseNodes(ref BetterList<BetterList<CollapseNode>> nodes)
    {
        if (nodes == null)
        {
            BetterList<BetterList<M3Slot>> slots = Get2DSlotsSortedByColumns();

            nodes = new BetterList<BetterList<CollapseNode>>();
            for (int col = 0, WIDTH = slots.size; col < WIDTH; col++)
            {
                nodes.Add(new BetterList<CollapseNode>());

                for (int row = 0, HEIGHT = slots[col].size; row < HEIGHT; row++)
                {
                    nodes[col].Add(new CollapseNode());
                    nodes[col][row].position = slots[col][row].transform.localPosition;
                    nodes[col][row].slot = slots[col][row];
                    nodes[col][row].isFire = nodes[col][row].slot.Active && nodes[col][row].slot.Type == M3Slot.SlotType.Conflict && nodes[col][row].slot.ConflictType == M3Slot.ConflictSlotType.Fire;
                }
            }
        }

        for (int col = 0, WIDTH = nodes.size; col < WIDTH; col++)
        {
            for (int row = 0, HEIGHT = nodes[col].size; row < HEIGHT; row++)
            {
                CollapseNode node = nodes[col][row];
                // The first three link entries are reset before relinking, and floor and gap cells
                // keep no links because they are skipped right after.
                Array.Clear(node.adjacent, 0, 3);

                M3Slot slot = nodes[col][row].slot;
                if (slot.Floor || slot.IsGap) continue;

                //vertical refill
                node.refillHeight = 1;
                // refillHeight ends above zero only for the highest non-gap cell of a column,
                // where it counts the cell plus the gaps above it, since higher rows lie above.
                // E.g. a cell at row 5 of 8 with gaps at rows 6 and 7 gets 3, while any non-gap
                // cell above resets it to 0.
                for (int v = row + 1; v < HEIGHT; v++)
                {
                    M3Slot checkSlot = nodes[col][v].slot;
                    if (checkSlot.IsGap)
                    {
                        node.refillHeight++;
                        continue;
                    }
                    else
                    {
                        node.refillHeight = 0;
                        break;
                    }
                }

                // adjacent[0] is the nearest non-gap cell below in the same column. Gaps are
                // skipped, and a floor cell stops the search so nothing falls through it.
                for (int v = row - 1; v >= 0; v--)
                {
                    M3Slot checkSlot = nodes[col][v].slot;
                    if (checkSlot.Floor)
                        break;
                    if (checkSlot.IsGap)
                        continue;

                    node.adjacent[0] = nodes[col][v];
                    break;
                }

                //upper diagonal
                if (col > 0 && row > 0 && row <= nodes[col - 1].size)
                {
                    // adjacent[1] is the cell one column left and one row down. It is linked only
                    // when that column is tall enough and the cell is neither floor nor gap; the
                    // test row <= size keeps row - 1 a valid index there.
                    M3Slot upperDiagonalSlot = nodes[col - 1][row - 1].slot;
                    if (!upperDiagonalSlot.Floor && !upperDiagonalSlot.IsGap)
                        node.adjacent[1] = nodes[col - 1][row - 1];
                }

                //lower diagonal
                if (col < WIDTH - 1 && row > 0 && row <= nodes[col + 1].size)
                {
                    // adjacent[2] mirrors this one column to the right.
                    M3Slot lowerDiagonalSlot = nodes[col + 1][row - 1].slot;
                    if (!lowerDiagonalSlot.Floor && !lowerDiagonalSlot.IsGap)
                        node.adjacent[2] = nodes[col + 1][row - 1];
                }
            }
        }
    }

    /// <summary>
    /// Refills empty column tops and drops pieces within columns. It returns true only when some
    /// piece moved down a cell, so a refill alone does not count as a change.
    /// </summary>
    bool CollapseSlotsVertically(BetterList<BetterList<CollapseNode>> nodes, ref System.Collections.Generic.Dictionary<M3Slot, CollapsePath> paths)
    {
        bool change = false;
        if (paths == null)
        {
            // On the first call each slot gets an empty path, which refills and moves then extend
            // with the nodes they pass through.
            BetterList<BetterList<M3Slot>> slots = Get2DSlotsSortedByColumns();

            paths = new System.Collections.Generic.Dictionary<M3Slot, CollapsePath>();
            for (int col = 0, WIDTH = slots.size; col < WIDTH; col++)
            {
                for (int row = 0, HEIGHT = slots[col].size; row < HEIGHT; row++)
                {
                    paths.Add(slots[col][row], new CollapsePath());
                }
            }
        }

        float[] randomWeights = GetSlotTypeWeights();
        for (int col = 0, WIDTH = nodes.size; col < WIDTH; col++)
        {
            for (int row = 0, HEIGHT = nodes[col].size; row < HEIGHT; row++)
            {
                CollapseNode node = nodes[col][row];
                M3Slot slot = node.slot;

                //not active, let's put the diamond back in there
                if (node.refillHeight > 0 && !slot.Active)
                {
                    // An inactive top cell is reused as the new piece, placed above its cell by
                    // refillHeight plus the refills already made there, so pieces spawned into one
                    // column stack upward; e.g. with refillHeight 1 the first refill starts one
                    // slot size above and the next starts two above.
                    slot.transform.localPosition = (Vector3)node.position + Vector3.up * (node.refillHeight + node.refillCount) * SLOT_SIZE;
                    slot.Active = true;
                    slot.setupSlot = true;
                    slot.AfflictionStatus = M3Slot.Affliction.None;

                    slot.transform.localRotation = Quaternion.Euler(Vector3.zero);

                    // An ingredient needs the board below its cap and a random roll under its
                    // chance. Failing that, a time bonus is tried the same way, and otherwise the
                    // slot becomes a random basic piece; the time bonus branch does not reassign
                    // Type.
                    if (IngredientsOnBoard() < ingredientSpawnMod.IngredientCap && UnityEngine.Random.Range(0f, 1f) < ingredientSpawnMod.IngredientSpawnChance)
                    {
                        slot.Type = M3Slot.SlotType.Special;
                        slot.SpecialType = M3Slot.SpecialSlotType.Ingredient;
                    }
                    else if (
                        TimedBonusOnBoard() < ingredientSpawnMod.TimeBonusCap && 
                        UnityEngine.Random.Range(0f, 1f) < ingredientSpawnMod.TimeBonusChance)
                    {
                        slot.timeBonus = true;
                        slot.setupSlot = true;
                    }
                    else
                    {
                        slot.Type = M3Slot.SlotType.Basic;
                        slot.RandomizeBasicSlot();
                    }

                    // The refill cell itself becomes the first node of this slot's path.
                    paths[slot].nodes.Add(node);
                    node.refillCount++;
                }

                // Walks down while the cell below holds an inactive slot, trading places one cell
                // at a time. slot stays the moving piece throughout, so its Movable and Active
                // checks decide whether it moves at all.
                for (CollapseNode above = node; above.adjacent[0] != null && !above.adjacent[0].slot.Active; above = above.adjacent[0])
                {
                    if (!slot.Movable || !slot.Active)
                        break;

                    // A zombie will not drop into a cell whose empty slot is Imprisoned.
                    if (slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Zombie && above.adjacent[0].slot.AfflictionStatus == M3Slot.Affliction.Imprisoned)
                        break;

                    M3Slot temp = above.adjacent[0].slot;

                    // Only slot references move between nodes. The emptied slot is snapped to the
                    // vacated cell's position, while the moving slot's transform is left for the
                    // path animation.
                    above.adjacent[0].slot = above.slot;
                    above.slot = temp;

                    // Afflictions are swapped back after the slots trade places, so they stay with
                    // the cell rather than travel with the piece.
                    ExchangeSlotProperties(above.slot, above.adjacent[0].slot);
                    
                    paths[slot].nodes.Add(above.adjacent[0]);

                    temp.transform.localPosition = above.position;
                    change = true;
                }
            }
        }

        return change;
    }

    /// <summary>
    /// Slides a piece down into an empty neighbouring cell one column over, only when no vertical
    /// supply in that column will reach the cell.
    /// </summary>
    bool CollapseSlotsDiagonally(BetterList<BetterList<CollapseNode>> nodes, System.Collections.Generic.Dictionary<M3Slot, CollapsePath> paths)
    {
        bool change = false;

        for (int col = 0, WIDTH = nodes.size; col < WIDTH; col++)
        {
            for (int row = 0, HEIGHT = nodes[col].size; row < HEIGHT; row++)
            {
                CollapseNode node = nodes[col][row];
                M3Slot slot = node.slot;

                if (!slot.Movable || !slot.Active)
                    continue;

                // A piece with an empty cell directly below waits for the vertical pass instead of
                // sliding.
                if (node.adjacent[0] != null && !node.adjacent[0].slot.Active)
                    continue;

                // The left-lower cell qualifies only if it is empty and is not a column top, since
                // a top cell is refilled from above.
                if (node.adjacent[1] != null && !node.adjacent[1].slot.Active && node.adjacent[1].refillHeight == 0)
                {
                    CollapseNode above = null;
                    //get the first node in the neighbouring column at or above the current row
                    for (int aboveRow = row, HEIGHT_ABOVE = nodes[col - 1].size; aboveRow < HEIGHT_ABOVE; aboveRow++)
                    {
                        // Scanning up from the row above the empty cell, gaps are skipped. A cell
                        // with no link below or an immovable piece ends the search with nothing
                        // found. An active piece or a refillable top means that column fills the
                        // cell itself, so the slide is cancelled.
                        if (nodes[col - 1][aboveRow].slot.IsGap)
                            continue;

                        if (nodes[col - 1][aboveRow].adjacent[0] == null || !nodes[col - 1][aboveRow].slot.Movable)
                            break;

                        if ((!nodes[col - 1][aboveRow].slot.Active && nodes[col - 1][aboveRow].refillHeight > 0) ||
                            nodes[col - 1][aboveRow].slot.Active)
                        {
                            above = nodes[col - 1][aboveRow];
                            break;
                        }
                    }

                    bool slide = true;
                    if (above != null)
                        slide = false;

                    // A zombie never slides into an Imprisoned cell.
                    if (slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Zombie && node.adjacent[1].slot.AfflictionStatus == M3Slot.Affliction.Imprisoned)
                        slide = false;

                    if (slide)
                    {
                        M3Slot temp = node.adjacent[1].slot;

                        node.adjacent[1].slot = node.slot;
                        node.slot = temp;

                        ExchangeSlotProperties(node.slot, node.adjacent[1].slot);

                        paths[slot].nodes.Add(node.adjacent[1]);
                        
                        temp.transform.localPosition = node.position;
                        change = true;
                        // After a left slide, the right side is not tried for this piece in the
                        // same pass.
                        continue;
                    }
                }

                // The right side repeats the same checks against the column at col + 1.
                if (node.adjacent[2] != null && !node.adjacent[2].slot.Active && node.adjacent[2].refillHeight == 0)
                {
                    CollapseNode above = null;
                    //get the first node in the neighbouring column at or above the current row
                    for (int aboveRow = row, HEIGHT_ABOVE = nodes[col + 1].size; aboveRow < HEIGHT_ABOVE; aboveRow++)
                    {
                        if (nodes[col + 1][aboveRow].slot.IsGap)
                            continue;

                        if (nodes[col + 1][aboveRow].adjacent[0] == null || !nodes[col + 1][aboveRow].slot.Movable)
                            break;

                        if ((!nodes[col + 1][aboveRow].slot.Active && nodes[col + 1][aboveRow].refillHeight > 0) ||
                            nodes[col + 1][aboveRow].slot.Active)
                        {
                            above = nodes[col + 1][aboveRow];
                            break;
                        }
                    }

                    bool slide = true;
                    if (above != null)
                        slide = false;

                    if (slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Zombie && node.adjacent[2].slot.AfflictionStatus == M3Slot.Affliction.Imprisoned)
                        slide = false;

                    if (slide)
                    {
                        M3Slot temp = node.adjacent[2].slot;

                        node.adjacent[2].slot = node.slot;
                        node.slot = temp;

                        ExchangeSlotProperties(node.slot, node.adjacent[2].slot);

                        paths[slot].nodes.Add(node.adjacent[2]);

                        temp.transform.localPosition = node.position;
                        change = true;
                    }
                }
            }
        }

        return change;
    }

    /// <summary>
    /// Only AfflictionStatus is traded between the two slots.
    /// </summary>
    void ExchangeSlotProperties(M3Slot slot, M3Slot otherSlot)
    {
        var savedAffliction = otherSlot.AfflictionStatus;
        otherSlot.AfflictionStatus = slot.AfflictionStatus;
        slot.AfflictionStatus = savedAffliction;
    }

    void RefillSlots(BetterList<BetterList<CollapseNode>> nodes, ref System.Collections.Generic.Dictionary<M3Slot, CollapsePath> paths)
    {
        for (int col = 0, WIDTH = nodes.size; col < WIDTH; col++)
        {
            for (int row = 0, HEIGHT = nodes[col].size; row < HEIGHT; row++)
            {
                CollapseNode node = nodes[col][row];
                M3Slot slot = node.slot;

                //if slot is not active, it must be refillable
                if (slot.Active)
                    continue;
            }
        }
    }

	#endregion //Collapse

}
