/*
 * Builds board actions such as clears, waits and triggers and puts them into a BetterList queue
 * supplied by the caller. Static factory methods create an M3Action, set its slots and wait time,
 * and add either optional color binding or animation data. They then append the action or insert
 * it at a given index. The single-slot AddAction also works out a DetonateType from a special
 * slot's detonation and enhancement types. AddActionAtIndex rewrites DetonationShape on gold
 * special slots before a Clear action is queued.
 */
using UnityEngine;

/// <summary>
/// Used by m3 control to keep track of board actions
/// that occur independently of player input.
/// </summary>
public class M3Action
{
    /// <summary>
    /// AddWait is the only factory here that picks a type itself, always Wait; the other factories
    /// take the type from the caller.
    /// </summary>
    public enum ActionType
    {
        Clear,
        FakeClear,
        Trigger,
        Wait,
        BonusClear,
    }

    /// <summary>
    /// None is the enum's default value, so any action that AddAction does not map to a detonation
    /// keeps None.
    /// </summary>
    public enum DetonateType
    {
        None,
        Line,
        Crucible,
        CrucibleMega,
        Explosion3x3,
        Explosion5x5,
        ColorPurge,
        ColorOverload,
        ColorDoublePurge,
        Global,
        TinyCrucible,
    }

    #region Properties
    private ActionType mType;
    /// <summary>
    /// The type of action to take
    /// </summary>
    public ActionType AType
    {
        get { return mType; }
        set { mType = value; }
    }

    /// <summary>
    /// Left null for actions made by AddWait, which never assigns slots.
    /// </summary>
    private M3Slot[] mSlots;
    /// <summary>
    /// The slots involved with an action
    /// </summary>
    public M3Slot[] Slots
    {
        get { return mSlots; }
        set { mSlots = value; }
    }

    /// <summary>
    /// Set to M3Board.ACTION_WAIT_TIME by AddAction; AddActionAtIndex and AddWait use it only as a
    /// default that the caller may override.
    /// </summary>
    private float mWaitTime;
    /// <summary>
    /// The amount of time to wait for the action
    /// </summary>
    public float WaitTime
    {
        get { return mWaitTime; }
        set { mWaitTime = value; }
    }

    private string mTriggerAnimation;
    /// <summary>
    /// The animation to trigger when performing the action
    /// </summary>
    public string TriggerAnimation
    {
        get { return mTriggerAnimation; }
        set { mTriggerAnimation = value; }
    }

    /// <summary>
    /// Within this class it is set only to "fireworks", for crucible detonations.
    /// </summary>
    private string mTriggerSound;
    /// <summary>
    /// The sound to trigger when performing the action
    /// </summary>
    public string TriggerSound
    {
        get { return mTriggerSound; }
        set { mTriggerSound = value; }
    }

    private M3Board.SlotAnimation.ClearType mClearType;
    /// <summary>
    /// The type of clear to perform
    /// </summary>
    public M3Board.SlotAnimation.ClearType ClearType
    {
        get { return mClearType; }
        set { mClearType = value; }
    }

    private M3Slot mClearOriginSlot;
    public M3Slot ClearOriginSlot
    {
        get { return mClearOriginSlot; }
        set { mClearOriginSlot = value; }
    }

    private DetonateType mDetonate;
    public DetonateType Detonate
    {
        get { return mDetonate; }
        set { mDetonate = value; }
    }

    /// <summary>
    /// Read it only when IsColorBound is true; the default parameter value (-1) is outside the
    /// named members.
    /// </summary>
    private M3Slot.BasicSlotType mColorBound;
    public M3Slot.BasicSlotType ColorBound
    {
        get { return mColorBound; }
        set { mColorBound = value; }
    }

    /// <summary>
    /// Set only by the array AddAction when colorbind is true.
    /// </summary>
    private bool mIsColorBound;
    public bool IsColorBound
    {
        get { return mIsColorBound; }
        set { mIsColorBound = value; }
    }

    /// <summary>
    /// Filled only by AddActionAtIndex and null unless the caller passes data.
    /// </summary>
    private BoardAnimation.PackedData mAnimationData;
    public BoardAnimation.PackedData AnimationData
    {
        get { return mAnimationData; }
        set { mAnimationData = value; }
    }

    #endregion

    #region Methods
    /// <summary>
    /// Adds a new m3 action to a queue
    /// <param name='queue'> The queue to add the action to </param>
    /// <param name='slot'> The main slot involved with the action being added </param>
    /// <param name='type'> The type of action to add </param>
    /// </summary>
    public static M3Action AddAction(BetterList<M3Action> queue, M3Slot slot, ActionType type, bool colorbind=false, M3Slot.BasicSlotType colorbindType=(M3Slot.BasicSlotType)(-1))
    {
        // A null slot queues nothing and returns null, so callers must allow for a null result.
        if (slot == null)
            return null;

        // The array overload has already queued the action. Setting Detonate afterwards still
        // reaches the queued entry because M3Action is a reference type.
        M3Action a = AddAction(queue, new M3Slot[] { slot }, type ,colorbind ,colorbindType);

        // Ingredient, VIP and Protector specials keep Detonate at None.
        if (slot.Type == M3Slot.SlotType.Special &&
            slot.SpecialType != M3Slot.SpecialSlotType.Ingredient &&
            slot.SpecialType != M3Slot.SpecialSlotType.VIP &&
            slot.SpecialType != M3Slot.SpecialSlotType.Protector)
        {
            // The mapping is symmetric for mixed pairs. Gold enhanced with Platinum and Platinum
            // enhanced with Gold both give CrucibleMega, Gold with Super and Super with Gold give
            // ColorOverload, and Platinum with Super gives ColorDoublePurge either way.
            if (slot.DetonationType == M3Slot.SpecialSlotType.Gold)
            {
                if (slot.enhanced && slot.enhancedType == M3Slot.SpecialSlotType.Super)
                    a.Detonate = DetonateType.ColorOverload;
                else if (slot.enhanced && slot.enhancedType == M3Slot.SpecialSlotType.Platinum)
                    a.Detonate = DetonateType.CrucibleMega;
                else if (slot.enhanced && slot.enhancedType == M3Slot.SpecialSlotType.Gold)
                    a.Detonate = DetonateType.Crucible;
                else
                    a.Detonate = DetonateType.Line;
            }
            else if (slot.DetonationType == M3Slot.SpecialSlotType.Platinum)
            {
                // An unenhanced platinum gives Explosion3x3; enhancing it with another platinum
                // widens this to Explosion5x5.
                if (slot.enhanced && slot.enhancedType == M3Slot.SpecialSlotType.Super)
                    a.Detonate = DetonateType.ColorDoublePurge;
                else if (slot.enhanced && slot.enhancedType == M3Slot.SpecialSlotType.Platinum)
                    a.Detonate = DetonateType.Explosion5x5;
                else if (slot.enhanced && slot.enhancedType == M3Slot.SpecialSlotType.Gold)
                    a.Detonate = DetonateType.CrucibleMega;
                else
                    a.Detonate = DetonateType.Explosion3x3;
            }
            else if (slot.DetonationType == M3Slot.SpecialSlotType.Super)
            {
                // Only a super enhanced with a super reaches Global.
                if (slot.enhanced && slot.enhancedType == M3Slot.SpecialSlotType.Super)
                    a.Detonate = DetonateType.Global;
                else if (slot.enhanced && slot.enhancedType == M3Slot.SpecialSlotType.Platinum)
                    a.Detonate = DetonateType.ColorDoublePurge;
                else if (slot.enhanced && slot.enhancedType == M3Slot.SpecialSlotType.Gold)
                    a.Detonate = DetonateType.ColorOverload;
                else
                    a.Detonate = DetonateType.ColorPurge;
            }
            else if (slot.DetonationType == M3Slot.SpecialSlotType.Crucible)
            {
                // Crucible ignores the enhancement flags completely.
                a.Detonate = DetonateType.TinyCrucible;
                a.TriggerSound = "fireworks";
            }
        }
        return a;
    }

    /// <summary>
    /// This overload neither computes Detonate nor calls CheckForGoldSlots.
    /// </summary>
    public static M3Action AddAction(BetterList<M3Action> queue, M3Slot[] slots, ActionType type, bool colorbind=false, M3Slot.BasicSlotType colorbindType=(M3Slot.BasicSlotType)(-1))
    {
        if (slots == null)
            return null;

        M3Action a = new M3Action();
        a.AType = type;
        a.Slots = slots;
        a.WaitTime = M3Board.ACTION_WAIT_TIME;
        // When colorbind is false, colorbindType is ignored and IsColorBound stays false.
        if (colorbind)
        {
            a.IsColorBound = true;
            a.ColorBound = colorbindType;
        }
        queue.Add(a);
        return a;
    }

    /// <summary>
    /// Unlike AddAction, this single-slot path sets no Detonate value from the slot.
    /// </summary>
    public static M3Action AddActionAtIndex(BetterList<M3Action> queue, M3Slot slot, ActionType type, int index, float waitTime = M3Board.ACTION_WAIT_TIME, BoardAnimation.PackedData animationData = null)
    {
        if (slot == null)
            return null;

        return AddActionAtIndex(queue, new M3Slot[] { slot }, type, index, waitTime, animationData);
    }

    public static M3Action AddActionAtIndex(BetterList<M3Action> queue, M3Slot[] slots, ActionType type, int index, float waitTime = M3Board.ACTION_WAIT_TIME, BoardAnimation.PackedData animationData = null)
    {
        if (slots == null)
            return null;

        // The gold shapes are rewritten on the slots themselves, before the action is created, so
        // the change stays even though only the action is queued.
        CheckForGoldSlots(slots, type);

        M3Action a = new M3Action();
        a.AType = type;
        a.Slots = slots;
        a.WaitTime = waitTime;
        a.AnimationData = animationData;
        // The action goes at position index instead of at the end of the queue.
        queue.Insert(index, a);
        return a;
    }

    /// <summary>
    /// Adds an empty action with a wait time
    /// </summary>
    public static M3Action AddWait(BetterList<M3Action> queue, float waitTime=M3Board.ACTION_WAIT_TIME)
    {
        // No slots are assigned, so Slots stays null for wait actions.
        M3Action a = new M3Action();
        a.AType = ActionType.Wait;
        a.WaitTime = waitTime;
        queue.Add(a);
        return a;
    }

    private static void CheckForGoldSlots(M3Slot[] slots, ActionType type)
    {
        // Only Clear actions change gold slots; every other type leaves the slots untouched.
        if (type == ActionType.Clear)
        {
            foreach (M3Slot slot in slots)
            {
                if (slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.Gold)
                {
                    // For example, a gold special slot in a Clear takes its GoldType as the
                    // DetonationShape it will use.
                    slot.DetonationShape = slot.GoldType;
                }
            }
        }
    }
    #endregion
}
