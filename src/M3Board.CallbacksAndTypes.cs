/*
 * Gathers M3Board's outgoing notifications and the helper types its match logic uses. Match, clear
 * and end-of-turn events go to eventReceiver through SendMessage. Each is skipped when the
 * receiver or its callback name is unset, and none requires the receiver to have a handler. Slot
 * animations are created through BoardAnimationController.Main and tracked in animatedSlots, so a
 * repeat request for the same slot and prefix reuses the existing animation. MatchInfo describes a
 * found run of slots and works out its type lazily from any special slots in it, while
 * CandidateMatch, CollapseNode, CollapsePath and SlotAnimation carry data for match search,
 * collapsing and animation playback.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Handles all changes to the board state.
/// </summary>
public partial class M3Board : MonoBehaviour
{
    public PowerUp PowerUpMode
    {
        get { return mPowerUpMode; }
        set { mPowerUpMode = value; }
    }

	private int CacheOnBoard()
	{
		int count = 0;
		foreach (M3Slot slot in slots)
		{
		}
		return count;
	}

    /// <summary>
    /// Hands the controller the slot's local position rather than the slot itself, so the animation
    /// is placed by coordinates alone.
    /// </summary>
    private BoardAnimation CreateAnimation(string prefix, M3Slot slot, float delay, bool autohide, string animationController, bool isBoss)
    {
        return BoardAnimationController.Main.AddAnimation(prefix, slot.transform.localPosition, delay, autohide, animationController, isBoss);
    }

    public BoardAnimation AnimateSlot(M3Slot slot, string prefix, float delay = 0, string animationController = "BoardAnimations", bool isBoss = false)
    {
        // If we're already awaiting animation for this slot, don't bother and just return the existing animation.
        foreach (var animPair in animatedSlots)
        {
            // A reuse needs both the same slot and the same prefix, so the same slot with a
            // different prefix gets a second animation; the scan is linear over every tracked
            // pair.
            if (animPair.Key == slot && animPair.Value.Prefix == prefix)
            {
                return animPair.Value;
            }
        }

        // Boss animations are created without autohide, so the controller is not asked to hide
        // them on its own.
        bool wantAutohide = !isBoss;

        BoardAnimation animation = CreateAnimation(prefix, slot, delay, wantAutohide, animationController, isBoss);
        KeyValuePair<M3Slot, BoardAnimation> animationPair = new KeyValuePair<M3Slot, BoardAnimation>(slot, animation);
        // Recording the pair is what lets the lookup above return this animation on a later call
        // with the same slot and prefix.
        animatedSlots.Add(animationPair);

        return animation;
    }

    private void TriggerMatchCallback(MatchInfo match)
    {
        if (eventReceiver == null || string.IsNullOrEmpty(matchCallback))
        {
            return;
        }

        // The receiver is handed an array built from the match's slots rather than the BetterList
        // itself.
        M3Slot[] slots = match.slots.ToArray();
        eventReceiver.SendMessage(matchCallback, slots, SendMessageOptions.DontRequireReceiver);
    }

    private void TriggerClearCallback(BetterList<M3Slot> clearslots)
    {
        if (eventReceiver == null || string.IsNullOrEmpty(clearCallback))
        {
            return;
        }

        // The receiver and callback name are checked here before delegating, because the array
        // overload itself only checks the array for null.
        TriggerClearCallback(clearslots.ToArray());
    }

    private void TriggerClearCallback(M3Slot[] slotArray)
    {
        if (slotArray != null)
        {
            eventReceiver.SendMessage(clearCallback, slotArray, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void TriggerEndTurnCallback()
    {

        if (eventReceiver == null || string.IsNullOrEmpty(endTurnCallback))

        {
            return;
        }
        // Sent with no argument, unlike the match and clear callbacks, which pass slot arrays.
        eventReceiver.SendMessage(endTurnCallback, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Returns true only for a special slot whose special type is VIP or Protector; null,
    /// non-special slots and other special types give false.
    /// </summary>
    private bool IgnoreSwapRestrictions(M3Slot slot)
    {
        if (slot != null && slot.Type == M3Slot.SlotType.Special)
        {
            if (slot.SpecialType == M3Slot.SpecialSlotType.VIP || slot.SpecialType == M3Slot.SpecialSlotType.Protector)
            {
                return true;
            }
        }

        return false;
    }

    public class MatchInfo
    {
        public enum MatchType
        {
            NotSet,
            Regular,
            Gold,
            Platinum,
            Super
        }

        public enum MatchShape
        {
            Horizontal,
            Vertical
        }

        public BetterList<M3Slot> slots = new BetterList<M3Slot>();
        public MatchShape shape;

        private MatchType type = MatchType.NotSet;
        private M3Slot keySlot;
        private bool consumed;

        public MatchInfo()
        {
        }

        public M3Slot CurrentSlot
        {
            get
            {
                // The first slot of the run, or null when the match holds no slots.
                return slots.size > 0 ? slots[0] : null;
            }
        }

        public MatchType Type
        {
            get
            {
                // Computed once and cached, so slots added after the first read do not change the
                // result.
                if (type == MatchType.NotSet)
                {
                    type = MatchType.Regular;

                    // Every special slot overwrites keySlot, so the last special slot in the list
                    // wins, while type changes only for Gold, Platinum or Super. For slots [basic,
                    // Gold, VIP], keySlot ends as the VIP slot and type stays Gold.
                    for (int i = 0, count = slots.size; i < count; ++i)
                    {
                        if (slots[i].Type == M3Slot.SlotType.Special)
                        {
                            keySlot = slots[i];
                            if (slots[i].SpecialType == M3Slot.SpecialSlotType.Gold)
                            {
                                type = MatchType.Gold;
                            }
                            else if (slots[i].SpecialType == M3Slot.SpecialSlotType.Platinum)
                            {
                                type = MatchType.Platinum;
                            }
                            else if (slots[i].SpecialType == M3Slot.SpecialSlotType.Super)
                            {
                                type = MatchType.Super;
                            }
                        }
                    }
                }

                return type;
            }
        }

        public bool ContainsSlot(M3Slot checkslot)
        {
            foreach (M3Slot slot in slots)
            {
                if (slot == checkslot)
                {
                    return true;
                }
            }

            return false;
        }

        public M3Slot KeySlot
        {
            get
            {
                // keySlot is only set by the Type getter, so before Type has been read this falls
                // back to the first slot even when the match holds a special slot.
                return (keySlot != null) ? keySlot : CurrentSlot;
            }
        }

        /// <summary>
        /// Only raises a flag; it leaves the slots and the type unchanged.
        /// </summary>
        public void Consume()
        {
            consumed = true;
        }

        public bool IsConsumed
        {
            get
            {
                return consumed;
            }
        }
    }

    class CandidateMatch
    {
        public M3Slot candidateSlot;
        public BetterList<M3Slot> otherSlots = new BetterList<M3Slot>();

        /// <summary>
        /// params lets callers pass the matching slots as separate arguments; they are copied into
        /// otherSlots in the given order.
        /// </summary>
        public CandidateMatch(M3Slot candidateSlot, params M3Slot[] matchingSlots)
        {
            this.candidateSlot = candidateSlot;

            foreach (M3Slot slot in matchingSlots)
            {
                otherSlots.Add(slot);
            }
        }

        public override bool Equals(object obj)
        {
            CandidateMatch c = obj as CandidateMatch;
            if (c == null)
            {
                return false;
            }

            // Equal when both share the candidate slot, their other slots have the same count, and
            // each of this one's other slots appears in the other one's list, in any order.
            bool equals = candidateSlot.Equals(c.candidateSlot);
            equals &= otherSlots.size == c.otherSlots.size;

            foreach (M3Slot slot in otherSlots)
            {
                equals &= c.otherSlots.Contains(slot);
            }

            return equals;
        }

        public override int GetHashCode()
        {
            // XOR of the slot hashes ignores order, in step with Equals ignoring the order of
            // otherSlots.
            int hashCode = candidateSlot.GetHashCode();

            foreach(M3Slot slot in otherSlots)
            {
                hashCode ^= slot.GetHashCode();
            }

            return hashCode;
        }
    }

    public class SpawnMod
    {
        // Spawn mods (KITCHENADV)
        public float IngredientSpawnChance = 0.2f;
        public int IngredientCap;
        public float TimeBonusChance = 0.2f;
        public int TimeBonusCap;
        public float CacheSpawnChance = 0.2f;
        public int CacheCap;
    }

    public class CollapseNode
    {
        public Vector2 position;
        /// <summary>
        /// Room for three neighbouring nodes; entries stay null until assigned.
        /// </summary>
        public CollapseNode[] adjacent = new CollapseNode[3];
        public M3Slot slot;
        public int refillHeight;
        public int refillCount;
        public bool isFire;
    }

    public class CollapsePath
    {
        public BetterList<CollapseNode> nodes = new BetterList<CollapseNode>();
    }

    public class SlotAnimation
	{
		// The authoritative event types -- to add a new board animation type, you need to examine these types and the methods that use them
		public enum Type
		{
			Swap,
			Clear,
			Replace,
			Collapse,
			Refresh,
            Pulse,
            MoveInto,
            Purge,
            BossTarget,
            VaultDisperse,
            BodyguardAttack,
            WaterDouse,
		}

		/// <summary>
		/// Selects which of the type-specific fields below apply; fields meant for other types keep
		/// their defaults.
		/// </summary>
		public Type type;
		public M3Slot[] slots;

		// 'Clear' specific
		public enum ClearType
		{
			Instant,		// explodes at them at the same time, coming from slot 0
			Radiating,		// delays each explosion from stacking and starts from the center
			Purge,			// delays each explosion and starts from the edges
		}
			
		public ClearType clearType;
        public M3Slot clearOriginSlot = null;

        public string clearingAnimation;
        public string clearingSound;

		public bool isFastSwap;

        // 'Collapse' specific
        public Vector3[][] collapsePositions;

        // 'Refresh' specific
        public bool invertRefresh;

        // 'VaultDisperse' specific
        public Dictionary<M3Slot, BetterList<M3Slot>> vaultDisperseSlots = null;

        // 'Pulse' specific
        public BetterList<M3Slot> igniteSlots = null;
        public BetterList<M3Slot> waterSlots = null;
		}

    public enum PowerUp
    {
        None,
        Hammer,
        Bodyguard,
    }

    class CollapseAnimationInfo
    {
        public M3Slot slot;
        public Vector3[] positions;
    }
}
