/*
 * Keeps a board-aligned layer of overlay tiles and ties them to board slots by position rather
 * than by reference: a tile belongs to a slot when their local x and y differ by at most one unit
 * (FudgeEquals). Update rescans child AttachTiles into a cached array each frame,
 * AttachTileDestroyed trims that array between scans, and every query and clearing method reads
 * it. Clearing methods destroy the tile, play a slot animation and notify ObjectiveController. For
 * tutorials, ConfigureBlackoutLayer fills blackoutTiles once; each BlackoutTiles call then either
 * shows the next story line for the current tutorialStep or opens that step's tiles, builds
 * AllowedInputs and advances the step. UnblackoutTiles undoes all tutorial visuals.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class BoardOverlayer : MonoBehaviour {

    /// <summary>
    /// Index into the story steps of the current tutorialStep; BlackoutTiles increments it once per
    /// story line shown and resets it to 0 when it moves on to the board phase.
    /// </summary>
    private int mStoryStep = 0;
    /// <summary>
    /// Every TutorialTile handled by the tutorial methods: the layer's own tiles plus the
    /// BlackoutTiles spawned by ConfigureBlackoutLayer. Nothing in this class clears it, so a
    /// second ConfigureBlackoutLayer call appends to it.
    /// </summary>
    private BetterList<TutorialTile> blackoutTiles = new BetterList<TutorialTile>();
    /// <summary>
    /// Swipes permitted in the current tutorial step. BlackoutTiles clears and rebuilds it on each
    /// call, and only directional doodads add to it.
    /// </summary>
    private BetterList<M3Input.M3InputInfo> mAllowedInputs = new BetterList<M3Input.M3InputInfo>();

    /// <summary>
    /// Step number compared with each TutorialTile.tutorialStep entry; it starts at 1 and rises
    /// only when BlackoutTiles finishes a step's board phase, never during story lines.
    /// </summary>
    private int tutorialStep = 1;

    /// <summary>
    /// Starts as an empty array, so queries made before the first Update loop over nothing instead
    /// of failing on null.
    /// </summary>
    private AttachTile[] mAttachTiles = new AttachTile[0];

    private static BoardOverlayer main = null;
    /// <summary>
    /// Lazily finds the instance when Awake has not run yet, for example in edit mode; it returns
    /// null when the scene has no BoardOverlayer.
    /// </summary>
    public static BoardOverlayer Main
    {
        get
        {
            if (main == null)
            {
                main = FindObjectOfType<BoardOverlayer>();
            }
            return main;
        }
    }

    void Awake()
    {
        main = this;
        // Zeroing the layer's own offset keeps its children's local positions directly comparable
        // to slot local positions in FudgeEquals.
        this.transform.localPosition = Vector3.zero;
    }

    void Update()
    {
        // Runs in edit mode too because of ExecuteInEditMode. A tile added during a frame, as by
        // AttachIceAt, is missing from AttachTiles until the next rescan.
        mAttachTiles = GetComponentsInChildren<AttachTile>();
    }
    /// <summary>
    /// Stop keeping track of an attach tile that was destroyed.
    /// </summary>
    /// <param name="tile"></param>
    public void AttachTileDestroyed(AttachTile tile)
    {
        // Finds the first element that is this exact object, shifts the rest left by one and
        // shrinks the array. Example: [A,B,C] with B gives [A,C,C] after the shift, then [A,C]
        // after the resize. No match leaves the array unchanged.
        for (int i = 0; i < mAttachTiles.Length; i++)
        {
            if (mAttachTiles[i] == tile)
            {
                for (int j = i+1; j < mAttachTiles.Length; j++)
                {
                    mAttachTiles[j - 1] = mAttachTiles[j];
                }
                Array.Resize(ref mAttachTiles, mAttachTiles.Length - 1);
                return;
            }
        }
    }
    /// <summary>
    /// Returns all attach tiles that are children of this layer, refreshed every Update.
    /// </summary>
    public AttachTile[] AttachTiles
    {
        get
        {
            return mAttachTiles;
        }
    }

    /// <summary>
    /// Attaches a joint tile, moving it to the position of the given slot.
    /// </summary>
    /// <param name="tile"></param>
    /// <param name="slot"></param>
    public void AttachJointTileAt(AttachTile tile, M3Slot slot)
    {
        // Attachment is purely positional; copying the slot's full local position (z included) is
        // what makes every later lookup by position find this tile.
        tile.transform.localPosition = slot.transform.localPosition;
    }

    public void AttachIceAt(M3Slot slot)
    {
        // Parents the new tile to the Main instance. The type must be set before SetupSlot, and
        // the tile is only positioned after that.
        AttachTile ice = NGUITools.AddChild(BoardOverlayer.Main.gameObject, 
            Resources.Load<GameObject>("AttachTile")).GetComponent<AttachTile>();
        ice.AttachType = AttachTile.Type.Ice;
        ice.SetupSlot();
        AttachJointTileAt(ice, slot);
    }
    /// <summary>
    /// Gets all attached tiles at this slot.
    /// </summary>
    public void GetAttachedTiles(M3Slot slot, out BetterList<AttachTile> attachedTiles, out bool[] attachedTypes)
    {
        attachedTiles = new BetterList<AttachTile>();
        // One flag per AttachTile.Type name, indexed by (int)AttachType, which fits as long as the
        // enum values run from 0 without gaps.
        attachedTypes = new bool[System.Enum.GetNames(typeof(AttachTile.Type)).Length];
        foreach (AttachTile tile in AttachTiles)
        {
            if (FudgeEquals(tile.transform.localPosition, slot.transform.localPosition))
            {
                attachedTiles.Add(tile);
                attachedTypes[(int)tile.AttachType] = true;
            }
        }
    }

    /// <summary>
    /// Get all of the possible slots with the traits fulfilled
    /// </summary>
    public System.Collections.Generic.Dictionary<M3Slot, bool> GetSlotsWithAttachType(AttachTile.Type type)
    {
        // The slot-to-tiles map is built once up front, so the loop below does dictionary lookups
        // instead of a position scan per slot.
        System.Collections.Generic.Dictionary<M3Slot, BetterList<AttachTile>> attachedTilesAtSlot = GetAllAttachedTilesBySlot();
        System.Collections.Generic.Dictionary<M3Slot, bool> slots = new System.Collections.Generic.Dictionary<M3Slot, bool>();

        foreach (M3Slot slot in M3Board.Main.Slots)
        {
            // Every board slot gets a key that defaults to false, so callers can index any slot
            // without checking first. A slot listed twice in Slots would make Add throw.
            slots.Add(slot, false);
            if (!attachedTilesAtSlot.ContainsKey(slot))
            {
                continue;
            }
            // A slot can hold several tiles; one of the requested type is enough to set true.
            foreach (AttachTile attachTile in attachedTilesAtSlot[slot])
            {
                if (attachTile.AttachType == type)
                {
                    slots[slot] = true;
                }
            }
        }
        return slots;
    }

    public System.Collections.Generic.Dictionary<M3Slot, BetterList<AttachTile>> GetAllAttachedTilesBySlot()
    {
        System.Collections.Generic.Dictionary<M3Slot, BetterList<AttachTile>> attachedTiles = new System.Collections.Generic.Dictionary<M3Slot, BetterList<AttachTile>>();

        foreach (AttachTile tile in AttachTiles)
        {
            // Each tile is assigned to the first slot within tolerance, and the break keeps it
            // from being counted under a second slot. Tiles near no slot are left out of the
            // result.
            foreach (M3Slot slot in M3Board.Main.Slots)
            {
                if (FudgeEquals(tile.transform.localPosition, slot.transform.localPosition))
                {
                    if (!attachedTiles.ContainsKey(slot))
                    {
                        attachedTiles.Add(slot, new BetterList<AttachTile>());
                    }
                    attachedTiles[slot].Add(tile);
                    break;
                }
            }
        }
 
        return attachedTiles;
    }

	/// <summary>
	/// Used for clearing fences,ice, etc. by machine. For joint tiles, the moves calculation will take care of
    /// removing them GetJointTileAttached, etc.
	/// </summary>
	public void ClearAttachedTile(M3Slot slot, AttachTile.Type type)
    {
        // Only the first tile of this type at the slot is cleared; a second tile of the same type
        // stays.
        AttachTile attachedTile = GetAttachedTileOfType(slot, type);
        if (attachedTile == null)
        {
            return;
        }
        // Prison clearing also resets the slot's affliction and plays a sound. Brush and ice only
        // animate. Any other type is found but left in place.
        if (type == AttachTile.Type.Prison)
        {
            M3Board.Main.AnimateSlot(slot, "fence_break", 0f);
            AudioController.Main.PlaySound("cage_break");
            // The cached AttachTiles array still holds this destroyed tile until the next Update
            // rescans children.
            DestroyImmediate(attachedTile.gameObject);
            slot.AfflictionStatus = M3Slot.Affliction.None;
            if (ObjectiveController.Main != null)
            {
                ObjectiveController.Main.FenceClear();
            }
        }
        else if (type == AttachTile.Type.Brush || type == AttachTile.Type.Ice)
        {
            // The animation name depends on the type: brush uses one animation and ice uses the
            // other.
            M3Board.Main.AnimateSlot(slot, type == AttachTile.Type.Brush ? "goo_break" : "ice_break", 0f);
            if (attachedTile != null)
            {
                DestroyImmediate(attachedTile.gameObject);
            }
            if (ObjectiveController.Main != null && type == AttachTile.Type.Brush)
            {
                ObjectiveController.Main.BrushClear();
            }
            else if (ObjectiveController.Main != null && type == AttachTile.Type.Ice)
            {
                ObjectiveController.Main.IceClear();
            }
        }
    }
    /// <summary>
    /// Returns the first tile of the given type within one unit of the slot, or null when there is
    /// none. The type is checked first, so only tiles of that type need a position comparison.
    /// </summary>
    AttachTile GetAttachedTileOfType(M3Slot slot, AttachTile.Type type)
    {
        foreach (AttachTile attachTile in AttachTiles)
        {
            if (attachTile.AttachType == type)
            {
                if (FudgeEquals(attachTile.transform.localPosition, slot.transform.localPosition))
                {
                    return attachTile;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Returns the first slot within tolerance of the tile, or null when the tile does not sit over
    /// any slot.
    /// </summary>
    public M3Slot GetAttachedSlot(AttachTile tile)
    {
        foreach (M3Slot slot in M3Board.Main.Slots)
        {
            if (FudgeEquals(tile.transform.localPosition, slot.transform.localPosition))
            {
                return slot;
            }
        }
        return null;
    }

    public BossHealthBar AttachHealthBar(M3Slot slot, Vector2 offset)
    {
        BossHealthBar healthBar = NGUITools.AddChild(this.gameObject, Resources.Load<GameObject>("BossHealthBar"), true, true).GetComponent<BossHealthBar>();
        // The tile keeps the prefab's own z, takes the slot's x and y, then adds the offset (its z
        // becomes 0). Example: slot (100,-50) with offset (0,60) gives (100,10,prefab z).
        healthBar.transform.localPosition = new Vector3(slot.transform.localPosition.x, slot.transform.localPosition.y, healthBar.transform.localPosition.z) + (Vector3)offset;
        return healthBar;
    }

    public void RemoveHealthbar(BossHealthBar healthBar)
    {
        NGUITools.DestroyImmediate(healthBar.gameObject);
    }

	public void RemoveJointTile(M3Slot slot)
    {
        // Conflict slots keep their joint tiles unless they are Crates; every other slot type goes
        // on to removal.
        if ((slot.Type == M3Slot.SlotType.Conflict) && (slot.ConflictType != M3Slot.ConflictSlotType.Crate))
        {
            return;
        }
        BetterList<AttachTile> toRemove = new BetterList<AttachTile>();
        // One flag per attach type. The flags record which layers are present at the slot and
        // drive the priority filter below.
        bool[] hasType = new bool[System.Enum.GetNames(typeof(AttachTile.Type)).Length];
        // Remove goo+ice -> ice if slot has both (misconfiguration in editor)
        for (int i = 0; i < AttachTiles.Length; i++)
        {
            if (FudgeEquals(AttachTiles[i].transform.localPosition, slot.transform.localPosition))
            {
                hasType[(int)AttachTiles[i].AttachType] = true;
                toRemove.Add(AttachTiles[i]);
            }
        }
        // Peels the top layer only: Brush is kept when Ice or Prison sits above it, and Prison is
        // kept when Ice is present. RemoveAt(i--) re-checks index i, which now holds the next
        // element. Example: [Brush, Ice] with ice present removes Brush at 0, i becomes -1 and
        // then 0, so Ice is checked next.
        for (int i = 0; i < toRemove.size; i++)
        {
            if (toRemove[i].AttachType == AttachTile.Type.Brush)
            {
                if ((hasType[(int)AttachTile.Type.Ice]) || (hasType[(int)AttachTile.Type.Prison]))
                {
                    toRemove.RemoveAt(i--);
                }
            }
            else if (toRemove[i].AttachType == AttachTile.Type.Prison)
            {
                if (hasType[(int)AttachTile.Type.Ice])
                {
                    toRemove.RemoveAt(i--);
                }
            }
        }


        // A Prison that survives the filter is the only thing broken this call, and the return
        // stops ice or brush from also being cleared. Example: prison plus brush breaks the prison
        // now and the brush on a later call.
        foreach (AttachTile t in toRemove)
        {
            if (t.AttachType == AttachTile.Type.Prison)
            {
                M3Board.Main.AnimateSlot(slot, "fence_break", 0f);
                AudioController.Main.PlaySound("cage_break");
                DestroyImmediate(t.gameObject);
                slot.AfflictionStatus = M3Slot.Affliction.None;
                if (ObjectiveController.Main != null)
                {
                    ObjectiveController.Main.FenceClear();
                }
                return;
            }
        }
        // With no prison left, every remaining brush and ice tile is destroyed in this one pass,
        // each with its own animation and objective notification.
        foreach (AttachTile t in toRemove)
        {
            if (t.AttachType == AttachTile.Type.Brush || t.AttachType == AttachTile.Type.Ice)
            {
                M3Board.Main.AnimateSlot(slot, t.AttachType == AttachTile.Type.Brush ? "goo_break" : "ice_break", 0f);
                if (t != null)
                {
                    DestroyImmediate(t.gameObject);
                }
                if (ObjectiveController.Main != null && t.AttachType == AttachTile.Type.Brush)
                {
                    ObjectiveController.Main.BrushClear();
                }
                else if (ObjectiveController.Main != null && t.AttachType == AttachTile.Type.Ice)
                {
                    ObjectiveController.Main.IceClear();
                }
            }
        }
    }
    /// <summary>
    /// True when any tile at the slot has any of the listed types. An empty type list never
    /// matches, so it returns false.
    /// </summary>
    public bool HasJointTile(M3Slot slot, params AttachTile.Type[] type)
    {
        for (int i = 0; i < AttachTiles.Length; i++)
        {
            bool match = false;
            for (int j = 0; j < type.Length; j++)
            {
                if (AttachTiles[i].AttachType == type[j])
                {
                    match = true;
                    break;
                }
            }
            if (match && FudgeEquals(AttachTiles[i].transform.localPosition, slot.transform.localPosition))
            {
                return true;
            }
        }
        return false;
    }

    public void FloatingText(M3Slot slot, string msg)
    {
        GameObject floatingText = NGUITools.AddChild(this.gameObject, Resources.Load<GameObject>("UI/GameUI/ObjectiveTextIndicator"));
        floatingText.transform.localPosition = slot.transform.localPosition;
        // The message goes into the first UILabel found under the spawned indicator.
        floatingText.GetComponentInChildren<UILabel>().text = msg;
    }

    public void ConfigureBlackoutLayer(GameObject tutorialLayer)
    {
        // The layer is activated first because GetComponentsInChildren skips inactive objects by
        // default, so hidden tutorial tiles would otherwise be missed.
        NGUITools.SetActive(tutorialLayer, true);
        BetterList<M3Slot> slots = new BetterList<M3Slot>();
        foreach (TutorialTile tile in tutorialLayer.GetComponentsInChildren<TutorialTile>())
        {
            // So we can destroy and turn off all the tutorial tiles properly
            blackoutTiles.Add(tile);
            // Records every slot lying under an existing tutorial tile; those slots get no spawned
            // BlackoutTile.
            foreach (M3Slot slot in M3Board.Main.Slots)
            {
                if (FudgeEquals(tile.transform.localPosition, slot.transform.localPosition))
                {
                    slots.Add(slot);
                }
            }
        }
        // Add in the tiles which actually blackout
        foreach (M3Slot s in M3Board.Main.Slots)
        {
            // Every other board slot gets a BlackoutTile at its position, so the layer ends up
            // covering each slot exactly once.
            if (slots.Contains(s))
            {
                continue;
            }
            GameObject go = NGUITools.AddChild(tutorialLayer, 
                Resources.Load<GameObject>("BlackoutTile"));
            go.transform.localPosition = s.transform.localPosition;
            blackoutTiles.Add(go.GetComponent<TutorialTile>());
        }
    }
    /// <summary>
    /// Returns true if no blackout tile belongs to the current tutorial step
    /// </summary>
    /// <returns></returns>
    public bool NoTutorialStep()
    {
        // Returns true when no tile in blackoutTiles lists the current step, including when
        // blackoutTiles is empty.
        foreach (TutorialTile tile in blackoutTiles)
        {
            for (int t = 0; t < tile.tutorialStep.Length; t++ )
            {
                if (tile.tutorialStep[t] == tutorialStep)
                {
                    return false;
                }
            }
        }
        return true;
    }
    public bool SlotHasBlackoutTile(M3Slot slot)
    {
        foreach (TutorialTile tile in blackoutTiles)
        {
            // Inactive tiles are skipped, so a tile that BlackoutTiles hid for the current step
            // does not count as blacking out its slot.
            if (!NGUITools.GetActive(tile.gameObject))
            {
                continue;
            }
            if (FudgeEquals(tile.transform.localPosition, slot.transform.localPosition))
            {
                return true;
            }
        }
        return false;
    }
    public TutorialTile GetTutorialTileAtSlot(M3Slot slot)
    {
        // Searches the current children rather than blackoutTiles, and only active ones, because
        // GetComponentsInChildren skips inactive objects by default. It returns the first tile
        // within tolerance.
        foreach (TutorialTile tile in GetComponentsInChildren<TutorialTile>())
        {
            if (FudgeEquals(tile.transform.localPosition, slot.transform.localPosition))
            {
                return tile;
            }
        }
        return null;
    }

    public M3Slot GetSlotAtTutorialTile(TutorialTile tile)
    {
        foreach (M3Slot slot in M3Board.Main.Slots)
        {
            if (FudgeEquals(slot.transform.localPosition, tile.transform.localPosition))
            {
                return slot;
            }
        }
        return null;
    }
    /// <summary>
    /// Each call advances the tutorial by one beat. Example: with two story steps for tutorialStep
    /// 1, calls one and two show those lines, and call three runs the board phase of step 1, resets
    /// mStoryStep and moves to step 2.
    /// </summary>
    public void BlackoutTiles()
    {
        string dialogue = string.Empty;
        bool dialogueOnly = false;
        mAllowedInputs.Clear();
        // Stays true unless some tile belongs to this step. If it is still true after the loop,
        // the blackout is lifted and any input is accepted.
        bool setBoardInput = true; // No arrows means allow anything
        BetterList<TutorialStepInfo> storySteps = TutorialInfo.Main.GetStorySteps(this.tutorialStep);
        // Story phase: show the next line, disable board input and hide all blackout tiles.
        if (mStoryStep < storySteps.size)
        {
            NGUITools.SetActive(ObjectiveController.Main.storyOverlay, true);
            M3Input.Main.inputEnabled = false;
            NGUITools.SetActive(ObjectiveController.Main.tutorialGuy, true);
            ObjectiveController.Main.speechLabel.text = storySteps[mStoryStep].dialogue;

            // Friend places the avatar on the left at x -300 with an unrotated bubble. Villain and
            // VillainAngry move it to x 300 and turn the bubble 180 degrees about y. Any other
            // character keeps the left defaults and plays no animation.
            float xPos = -300f;
            float zRot = 0f;
            if (storySteps[mStoryStep].character == TutorialStepInfo.Character.Friend)
            {
                ObjectiveController.Main.tutorialAvatar.Play(TutorialStepInfo.Character.Friend.ToString());
            }
            else if (storySteps[mStoryStep].character == TutorialStepInfo.Character.Villain)
            {
                ObjectiveController.Main.tutorialAvatar.Play(TutorialStepInfo.Character.Villain.ToString());
                xPos = 300f;
                zRot = 180;
            }
            else if (storySteps[mStoryStep].character == TutorialStepInfo.Character.VillainAngry)
            {
                ObjectiveController.Main.tutorialAvatar.Play("Villain_Angry");
                xPos = 300f;
                zRot = 180;
            }
            ObjectiveController.Main.tutorialAvatar.transform.localPosition
                = new Vector3(xPos, ObjectiveController.Main.tutorialAvatar.transform.localPosition.y, ObjectiveController.Main.tutorialAvatar.transform.localPosition.z);
            ObjectiveController.Main.speechBubble.transform.localRotation
                = Quaternion.Euler(0f, zRot, 0f);
            foreach (TutorialTile tile in blackoutTiles)
            {
                NGUITools.SetActive(tile.gameObject, false);
            }
            mStoryStep++;
        }
        else
        {
            NGUITools.SetActive(ObjectiveController.Main.storyOverlay, false);
            M3Input.Main.inputEnabled = true;
            mStoryStep = 0;
            // Board phase: tiles listed for this step are hidden to open a gap in the blackout,
            // and every other tile is shown.
            foreach (TutorialTile tile in blackoutTiles)
            {
                // Turn the thing off
                bool hideThis = false;
                // The tile's parent must carry a TutorialInfo when the tile has a doodad
                // direction, because its step info supplies isPowerUpTutorial.
                TutorialInfo ti = tile.transform.parent.GetComponent<TutorialInfo>();
                // When there is no step info for tutorialStep, no tile is hidden and setBoardInput
                // stays true, so the check after this loop hides all tiles.
                if (TutorialInfo.Main.GetTutorialStep(tutorialStep) != null)
                {
                    for (int t = 0; t < tile.tutorialStep.Length; t++)
                    {
                        if (tile.tutorialStep[t] == this.tutorialStep)
                        {
                            hideThis = true;
                            setBoardInput = false;
                            if (tile.doodadDirection != TutorialDoodad.Direction.None)
                            {
                                M3Slot s = null;
                                // There is no break, so the last slot within tolerance is the one
                                // used.
                                foreach (M3Slot slot in M3Board.Main.Slots)
                                {
                                    if (FudgeEquals(tile.transform.localPosition, slot.transform.localPosition))
                                    {
                                        s = slot;
                                    }
                                }
                                TutorialDoodad doodad = NGUITools.AddChild(this.gameObject, TutorialDoodad.Prefab).GetComponent<TutorialDoodad>();
                                doodad.MoveDirection = tile.doodadDirection;
                                doodad.isPowerUpTutorial = ti.GetTutorialStep(tutorialStep).isPowerUpTutorial;
                                doodad.transform.localPosition = tile.transform.localPosition;
                                // A Point doodad only marks the tile. Directional doodads also add
                                // an allowed swipe on the slot: Up gives (0,1), Down (0,-1), Left
                                // (-1,0) and Right (1,0).
                                if ((doodad.MoveDirection != TutorialDoodad.Direction.None) &&
                                    (doodad.MoveDirection != TutorialDoodad.Direction.Point))
                                {
                                    M3Input.M3InputInfo input = new M3Input.M3InputInfo();
                                    input.targetSlot = s;
                                    input.inputDirection = Vector2.zero;
                                    if (doodad.MoveDirection == TutorialDoodad.Direction.Up)
                                    {
                                        input.inputDirection.y = 1;
                                    }
                                    else if (doodad.MoveDirection == TutorialDoodad.Direction.Down)
                                    {
                                        input.inputDirection.y = -1;
                                    }
                                    else if (doodad.MoveDirection == TutorialDoodad.Direction.Left)
                                    {
                                        input.inputDirection.x = -1;
                                    }
                                    else if (doodad.MoveDirection == TutorialDoodad.Direction.Right)
                                    {
                                        input.inputDirection.x = 1;
                                    }
                                    mAllowedInputs.Add(input); // This is cleared above
                                }
                            }
                        }
                    }
                }
                NGUITools.SetActive(tile.gameObject, !hideThis);
            }

            if (TutorialInfo.Main.GetTutorialStep(tutorialStep) != null &&
                !string.IsNullOrEmpty(TutorialInfo.Main.GetTutorialStep(tutorialStep).dialogue))
            {
                dialogue = TutorialInfo.Main.GetTutorialStep(tutorialStep).dialogue;
                if (TutorialInfo.Main.GetTutorialStep(tutorialStep).dialogueOnly)
                {
                    dialogueOnly = true;
                }
            }
            // A dialogue-only step, or a step that no tile belongs to, lifts the whole blackout so
            // the board is fully visible.
            if (dialogueOnly || setBoardInput)
            {
                foreach (TutorialTile tile in blackoutTiles)
                {
                    NGUITools.SetActive(tile.gameObject, false);
                }
            }

            // Update tutorial guy in case we're showing him
            if (!string.IsNullOrEmpty(dialogue))
            {
                NGUITools.SetActive(ObjectiveController.Main.tutorialGuy, true);
                ObjectiveController.Main.speechLabel.text = dialogue;

                float xPos = -300f;
                float zRot = 0f;
                if (TutorialInfo.Main.GetTutorialStep(tutorialStep).character == TutorialStepInfo.Character.Friend)
                {
                    ObjectiveController.Main.tutorialAvatar.Play(TutorialStepInfo.Character.Friend.ToString());
                }
                else if (TutorialInfo.Main.GetTutorialStep(tutorialStep).character == TutorialStepInfo.Character.Villain)
                {
                    ObjectiveController.Main.tutorialAvatar.Play(TutorialStepInfo.Character.Villain.ToString());
                    xPos = 300f;
                    zRot = 180;
                }
                else if (TutorialInfo.Main.GetTutorialStep(tutorialStep).character == TutorialStepInfo.Character.VillainAngry)
                {
                    ObjectiveController.Main.tutorialAvatar.Play("Villain_Angry");
                    xPos = 300f;
                    zRot = 180;
                }
                ObjectiveController.Main.tutorialAvatar.transform.localPosition
                    = new Vector3(xPos, ObjectiveController.Main.tutorialAvatar.transform.localPosition.y, ObjectiveController.Main.tutorialAvatar.transform.localPosition.z);
                ObjectiveController.Main.speechBubble.transform.localRotation
                    = Quaternion.Euler(0f, zRot, 0f);
            }
            else
            {
                NGUITools.SetActive(ObjectiveController.Main.tutorialGuy, false);
            }
            // The step advances only here, after the board phase, never during story lines.
            this.tutorialStep++;
        }
    }
	/// <summary>
	/// Call at endgame to make sure no tile is blacked out
	/// </summary>
	public void UnblackoutTiles()
    {
        // Hides every blackout tile and destroys every doodad under this layer.
        foreach (TutorialTile tile in blackoutTiles)
        {
            NGUITools.SetActive(tile.gameObject, false);
        }
        foreach (TutorialDoodad doodad in gameObject.GetComponentsInChildren<TutorialDoodad>())
        {
            DestroyImmediate(doodad.gameObject);
        }
        // Overlays are closed and input re-enabled only when an ObjectiveController exists.
        if (ObjectiveController.Main != null)
        {
            NGUITools.SetActive(ObjectiveController.Main.blackoutOverlay, false);
            NGUITools.SetActive(ObjectiveController.Main.tutorialGuy, false);
            NGUITools.SetActive(ObjectiveController.Main.storyOverlay, false);
            M3Input.Main.inputEnabled = true;
        }
        if (TutorialInfo.Main != null)
        {
            // Only the panel of the active special tutorial is hidden.
            if (TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.HammerTutorial)
            {
                NGUITools.SetActive(ObjectiveController.Main.hammerTutorial, false);
            }
            else if (TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.ProtectorTutorial)
            {
                NGUITools.SetActive(ObjectiveController.Main.protectorTutorial, false);
            }
        }
    }
    /// <summary>
    /// Remove the guy from the screen if we're showing only dialogue
    /// </summary>
    /// <param name="tutorialStep"></param>
    public void DismissGuy(int tutorialStep)
    {
        // Uses the step number passed in, not the field; BlackoutTiles has already incremented the
        // field after showing a step. The guy is hidden only for a step with non-empty dialogue
        // and dialogueOnly set.
        if (TutorialInfo.Main.GetTutorialStep(tutorialStep) != null &&
            !string.IsNullOrEmpty(TutorialInfo.Main.GetTutorialStep(tutorialStep).dialogue) &&
            TutorialInfo.Main.GetTutorialStep(tutorialStep).dialogueOnly)
        {
            NGUITools.SetActive(ObjectiveController.Main.tutorialGuy, false);
        }
    }
    public BetterList<M3Input.M3InputInfo> AllowedInputs
    {
        get
        {
            // Returns the live list, which the next BlackoutTiles call clears and refills.
            return mAllowedInputs;
        }
    }
    /// <summary>
    /// Matches when x and y each differ by at most 1 (inclusive); z is ignored. Example:
    /// (100.4,-50) and (99.6,-50.9) differ by 0.8 and 0.9, which is a match; a difference of 1.5 is
    /// not. Slots must lie more than a unit apart for a match to pick out one slot.
    /// </summary>
    private bool FudgeEquals(Vector3 a, Vector3 b)
    {
        // For some reason the localPosition of slots jiggle around a very small amount... so do a fudge comparison for position
        if ((Mathf.Abs(a.x - b.x) <= 1.0f) && (Mathf.Abs(a.y - b.y) <= 1.0f))
        {
            return true;
        }
        return false;
    }
}
