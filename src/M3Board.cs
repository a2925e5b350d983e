using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// This script controls the primary game actions: clicking on a slot, and the board initialization.
// It's multi-platform but the code repsonsible for handling the input events are in separate files.

/* ** IMPORTANT **
 * This script adjusts the "center" of the matrix as it is dynamically being resized.  The matrix
 * is always aligned based on the top and the left so these indicies (row and col) may change but not
 * the actual coordinates.
 * 
 * Note: this script uses a row and col index to keep track of things and must be able to detect if a
 * gem is ineligible (other than an empty gem) in each spot.  If there are circumstances (such as when
 * using a solid gem) that are possible but do not reside or abide by the live matrix, the script will
 * break without options.  Handling this scenario would allow the matrix limits to be defined by a width
 * and height, but have a sparse matrix within that.
 * 
 * The script does, however, support defining which slots within the grid are inactive (e.g. missing),
 * and will fall those objects first if they exist, and will refill those spots if they were not active.
 * */

[ExecuteInEditMode]
public partial class M3Board : MonoBehaviour
{
    // Boss targetting speed and other tweens
    public const float SLOT_SIZE        = 90.0f;
    private const float SLOT_SIZE_DIAG  = 128.0f;
    private const float HINT_TIME       = 3.0f;
    private const float SWAP_TWEEN_DURATION         = 0.2f;
    private const float FAST_SWAP_TWEEN_DURATION    = 0.05f;
    private const float ZOMBIE_SWAP_DURATION        = 0.01f;
    
    private const float CLEAR_TWEEN_DURATION = 0.25f; // The amount of time for a gem to fade away.
    private const float CLEAR_TWEEN_DELAY = 0.01f; // The amount of time to wait in between fading out gems.

    // This value regulates how fast gems "fall" when an empty slot moves into its place.
    private const float MIN_COLLAPSE_SPEED = 700.0f;
    private const float MAX_COLLAPSE_SPEED = 1400.0f;
    private const float COLLAPSE_THRESHOLD = 1018.23376f;
    private const float COLLAPSE_BOUNCE_SPEED = 200.0f;
    private const float COLLAPSE_BOUNCE_FACTOR = 0.25f;

    private const float REFRESH_TWEEN_DURATION = 0.075f; // The amount of time for a gem to fade in and out.
    private const float REFRESH_TWEEN_DELAY = 0.01f; // The amount of time to wait between slot refreshes.

    private const float PULSE_DURATION = 0.75f;

    private const float MINIMUM_TURN_DELAY = 0.25f;
    public const float ACTION_WAIT_TIME = 0.15f;

	private const float GLOBAL_CLEAR_DELAY = 0.0025f;
    
    private const float PURGE_TWEEN_DURATION = 0.1f; // The amount of time for a gem to fade away when purged.
    private const float PURGE_TWEEN_STAGGER  = 0.025f;
    
    private const float BOSS_TARGET_TWEEN_DURATION  = 0.15f;
    private const float BOSS_STAGGER_DELAY          = 1.0f;
    
    private const float CRUCIBLE_SPAWN_DELAY = 0.125f;
    private const float CRUCIBLE_DETONATE_DELAY = 0.10f;
    private const float CRUCIBLE_ANIMATION_PAUSE = 0.5f;

    private const int MIN_GAS_EXPLODE_TARGETS = 1;
    private const int MAX_GAS_EXPLODE_TARGETS = 1;

    private const float BODYGUARD_ATTACK_TWEEN_DURATION = 0.1f;

    private const float WATER_DOUSE_TWEEN_DURATION = 0.25f;

    // These are some properties that you can set within the editor to support resizing and randomizing a grid.
    // They don't are conveniences and aren't really required for normal gameplay.
    public bool arrangeSlots = false;                           // Whether the slots need to be arranged based on a width, height, or if the number of slots has changed
    public bool randomizeBasicSlots = false;                    // Whether to randomize the given slots or if they should be left alone - do not use in gameplay
    public bool setupSlots = false;                             // A flag to indicate if the slots need resizing and layout

    // Upstream message information.
    public GameObject eventReceiver;
    public string matchCallback;
    public string clearCallback;
    public string endTurnCallback;

    // The main array that holds the gems
    [SerializeField] M3Slot[] slots;

    bool minTurnDelay = false;
    bool bonusCascading = false;

    bool mRequiresInit      = true;     // This flag suppresses running through matches on startup.
    bool mWaitingForInput   = true;     // Indicates if we've hinted the potential move.  Do not hint moves with
                                        // matches within them since that's awkward.  While waiting, we need the
                                        // gems to wiggle around a bit so that users realize something is afoot.
                                        
    bool mUnpauseOnFirstMove = true;    // Used to send a tutorial event upstream.
    
    BetterList<CandidateMatch> currentCandidates;                               // The current list of match hints for the user
    BetterList<M3Slot.BasicSlotType> bonusCascadeMask = new BetterList<M3Slot.BasicSlotType>(); // A filter on what basic gems can chain with the bonus slots (from the highest seen downward)
    
    BetterList<M3Slot> currentHintSlots;
    DateTime lastSlotInputTime = DateTime.Now;

    public TutorialInfo tutorial;
    PowerUp mPowerUpMode = PowerUp.None;
    int mTurnCount = 0;
    int mPauseCount = 0;
    int animationWaitCounter = 0;
    
    // Shows all available basic tokens.
    public bool[] availableTileSet = new bool[System.Enum.GetNames(typeof(M3Slot.BasicSlotType)).Length];
    public BetterList<M3Slot.BasicSlotType> availableSlotType = new BetterList<M3Slot.BasicSlotType>();
    public float[] crateRewardProbabilities = new float[]{ 30f, 20f, 5f, 5f, 25f, 5f, 5f, 5f, 0f };
    public float[] bossSpawnZombieAttackProbabilities = new float[]{ 75f, 15f, 5f, 5f, 0f };
    public SpawnMod ingredientSpawnMod = new SpawnMod();
    
    // This bounds the grid formed by the backdrops - which tells the grid the size to
    // fill.  It doesn't change it, just gives the hint.
    [SerializeField] Vector2 boardDimensions = new Vector2(0, 0);
    
    // This is an action and animation queue.
    BetterList<M3Action> queue = new BetterList<M3Action>();
    BetterList<KeyValuePair<M3Slot, BoardAnimation>> animatedSlots = new BetterList<KeyValuePair<M3Slot, BoardAnimation>>();
    public BetterList<M3Slot> delayedDetonationSlots = new BetterList<M3Slot>();

    // An internal tracker for the number of turns between spawning tiles.
    int mSpawnFireInterval = -1;

    // This is an action and animation queue.
    BetterList<SlotAnimation> mAnimationQueue = new BetterList<SlotAnimation>();

    // The singleton instance.
    static M3Board main = null;
    
    public bool BonusCascading
    {
        get
        {
            return bonusCascading;
        }
        set
        {
            bonusCascading = value;
        }
    }
    
    public BetterList<M3Slot.BasicSlotType> BonusCascadingMask
    {
        get
        {
            if(bonusCascadeMask.size == 0)
            {
                foreach(M3Slot.BasicSlotType type in availableSlotType)
                {
                    bonusCascadeMask.Add(type);
                }
            }
            return bonusCascadeMask;
        }
    }
    void Awake()
    {
        // Make sure there is only ever one of these.  There used to only ever be one of these, but the main menu
        // started this card up behind the scenes even as a separate M3Board was started up overtop of it.
        if (main != null)
            NGUITools.Destroy(main.gameObject);

        main = this;
        slots = GetComponentsInChildren<M3Slot>();

        SetAvailibleTypes(availableTileSet);

        // Create a new input, as per the platform
        M3Input consoleInput = M3Input.Create(gameObject);
        consoleInput.eventReceiver = gameObject;
        
        // Name the objects in sorted order for ease of reference in the editor (e.g. Slot000...N).
        // The backdrops and delayed explosion graphics are named by the board matrix positions.
        for (int i = 0, imax = slots.Length; i < imax; ++i)
            slots[i].name = i.ToString("Slot000");

        // After resizing the board by adding a backdrop, you may want to arrange the slots by
        // declaring new width and height sizes.  Or not.  Only needs to run once at startup for now.
        M3Camera.Create();

        // Initialize the board.
        randomizeBasicSlots = true;
        setupSlots = true;
    }

    void OnDestroy()
    {
        if (main == this)
            main = null;
    }

    void OnApplicationPause (bool paused)
    {
        if (paused)
            mPauseCount++;
    }

    void Update ()
    {
        // Handle changes to the grid parameters.  These will all be there for debugging purposes, or to assist in arranging
        // the grid visually throughout development.  They don't need to be called on run.
        if (arrangeSlots)
        {
            arrangeSlots = false;
            ArrangeSlots();
        }

        // Reassign basic gems.
        if (randomizeBasicSlots)
        {
            randomizeBasicSlots = false;
            RandomizeBasicSlots();
        }

        // Initialize the board.
        if (setupSlots)
        {
            setupSlots = false;
            for (int i = 0, imax = slots.Length; i < imax; ++i)
                slots[i].setupSlot = true;
        }
        
        // Initialize the board.
        if(mRequiresInit)
        {
            mRequiresInit = false;
            Init();
        }

        // Put out the next animation
        if(IsReadyToAnimate())
            TriggerNextSlotAnimation();

        if((ShouldWaitForAnimations() == true) || 
            ((ObjectiveController.Main != null) && (ObjectiveController.Main.ActionLock == true || ObjectiveController.Main.WaitForNPC == true)))
        {
            lastSlotInputTime = DateTime.Now;
        }

        if(lastSlotInputTime.AddSeconds(HINT_TIME) < DateTime.Now)
        {
            if(BoardOverlayer.Main == null ||  BoardOverlayer.Main.NoTutorialStep())
            {
                if(bonusCascading == false)
                    ShowHint();
            }
        }
        
        if(mWaitingForInput)
        {
            WiggleVIPs();
        }
        else
        {
            StopVIPWiggles();
        }
    }

    void Init() {
        StartCoroutine(CheckForSlotRefreshing());
        mSpawnFireInterval = Puzzle.Main.Card.FireSpawnInterval;
        SetFireLoopVolume();
    }

    // Handles dimensions for when the grid is resized.
    public Vector2 BoardDimensions
    {
        get { return boardDimensions; }
        set
        {
            if (boardDimensions != value)
            {
                value.x = Mathf.Clamp((int) value.x, 0, 12);
                value.y = Mathf.Clamp((int) value.y, 0, 12);
                boardDimensions = value;
            }
        }
    }

    // Gets the array of slots.
    public M3Slot[] Slots
    {
        get { return slots; }
    }

    // This can be called as many times as convenient.
    public static M3Board Main
    {
        get
        {
            if (main == null)
                main = FindObjectOfType<M3Board>();
            return main;
        }
    }

    // Some helper functions to get access to just these two values.
    public int TurnCount
    {
        get { return mTurnCount; }
    }

    public int PauseCount
    {
        get { return mPauseCount; }
    }

    // Find an adjacent slot without sorting.  Use this for one-off requests.  Use the
    // other version if you've already sorted the grid.
    M3Slot FindAdjacentSlot(M3Slot targetSlot, Vector3 direction)
    {
        return FindSlotAtPosition(targetSlot.transform.localPosition + direction * SLOT_SIZE);
    }

    // A more convenient method for finding a slot that has already been sorted into a 2D array.
    public M3Slot FindAdjacentSlot(BetterList<BetterList<M3Slot>> sorted2D, M3Slot targetSlot, int offsetX, int offsetY)
    {
        int x_index = 0;
        int y_index = 0;
        bool found = false;

        for (int xmax = sorted2D.size; x_index < xmax; ++x_index)
        {
            y_index = 0;
            for (int ymax = sorted2D[x_index].size; y_index < ymax; ++y_index)
            {
                if (sorted2D[x_index][y_index] == targetSlot)
                {
                    found = true;
                    break;
                }
            }

            if (found)
                break;
        }
        
        if (x_index + offsetX < 0 || x_index + offsetX >= sorted2D.size)
            return null;

        if (y_index + offsetY < 0 || y_index + offsetY >= sorted2D[x_index + offsetX].size)
            return null;

        return sorted2D[x_index + offsetX][y_index + offsetY];
    }

    // Find the slot at the given local position (relative to the board object).
    public M3Slot FindSlotAtPosition(Vector3 position)
    {
        // The point is relative to the board, which has its layer set to Default (0), and its postion is default
        // which means that it matches the main camera's view.  For some reason you need to shift the ray down a bit
        // to get it to reliably hit the slot since there must be some rounding errors in the conversion.
        Vector3 worldPos = transform.TransformPoint(position);
        Ray ray = new Ray(worldPos + Vector3.back, Vector3.forward);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, (float) LayerMask.NameToLayer("Match3")))
            if (hit.collider != null)
                return M3Slot.GetSlotFromCollider(hit.collider);

        return null;
    }
    
    Vector2 GetSlotBoardPosition(M3Slot slot)
    {
        Vector2 pos = slot.transform.localPosition / SLOT_SIZE;
        pos.x = (int) (pos.x + (int) (boardDimensions.x * 0.5f));
        pos.y = (int) (pos.y + (int) (boardDimensions.y * 0.5f));

        return pos;
    }

    // Gets a sorted list of slots.  Sorts by y first, then by x.
    public M3Slot[] GetSlotsSortedByPosition()
    {
        return GetSlotsSortedByPosition(CompareSlotPositions);
    }

    // Gets a sorted list of slots.  Allows the user to specify the function used to sort.
    public M3Slot[] GetSlotsSortedByPosition(Comparison<M3Slot> comparer)
    {
        M3Slot[] temp = new M3Slot[slots.Length];

        for (int i = 0, imax = slots.Length; i < imax; ++i)
            temp[i] = slots[i];

        Array.Sort(temp, comparer);
        return temp;
    }

    // Sorts gems in a column-first format.
    int CompareSlotPositions(M3Slot a, M3Slot b)
    {
        Vector2 left    = a.transform.localPosition;
        Vector2 right   = b.transform.localPosition;

        int cmp_y = Mathf.RoundToInt(left.y).CompareTo(Mathf.RoundToInt(right.y));
        
        if (cmp_y == 0)
            return Mathf.RoundToInt(left.x).CompareTo(Mathf.RoundToInt(right.x));
        
        return cmp_y;
    }
    
    // Sorts gems by row first, as opposed to columns.
    int CompareSlotPositionsForGlobalClear(M3Slot a, M3Slot b)
    {
        Vector2 left    = a.transform.localPosition;
        Vector2 right   = b.transform.localPosition;

        int cmp_x = Mathf.RoundToInt(left.x).CompareTo(Mathf.RoundToInt(right.x));
        
        if (cmp_x == 0)
            return (Mathf.RoundToInt(-left.y)).CompareTo(Mathf.RoundToInt(-right.y));

        return cmp_x;
    }

    // Divides slots into groups by column using the known widths and horizontal limits of the slots.
    public BetterList<BetterList<M3Slot>> Get2DSlotsSortedByColumns()
    {
        BetterList<BetterList<M3Slot>> sorted2D = new BetterList<BetterList<M3Slot>>();

        M3Slot[] slotsSorted = GetSlotsSortedByPosition();

        // Get the left offset, used to compare x to column slots.
        float xMin = (boardDimensions.x * 0.5f - 0.5f) * SLOT_SIZE;
        
        // Compare each of the gems to the column x offsets.
        for (float x = 0; x < boardDimensions.x; ++x)
        {
            float xColumn = x * SLOT_SIZE - xMin;
            sorted2D.Add(new BetterList<M3Slot>());

            for (int i = 0, imax = slotsSorted.Length; i < imax; ++i)
            {
                if (slotsSorted[i] != null)
                {
                    if (Mathf.Abs(Mathf.Round(slotsSorted[i].transform.localPosition.x) - xColumn) < 9.0f)
                    {
                        sorted2D[(int) x].Add(slotsSorted[i]);
                        slotsSorted[i] = null;
                    }
                }
            }
        }

        return sorted2D;
    }

    // Gets a list of all of the obstructed (non-usable) slots in the grid.
    BetterList<M3Slot> GetAllInactiveSlots()
    {
        BetterList<M3Slot> list = new BetterList<M3Slot>();

        for (int i = 0, imax = slots.Length; i < imax; ++i)
            if (!slots[i].Active)
                list.Add(slots[i]);

        return list;
    }

    // Finds the most common type of basic slot.
    M3Slot.BasicSlotType FindMostCommonBasicSlotType()
    {
        int[] count = new int[availableSlotType.size];
        int maxType = 0;

        for (int i = 0, imax = availableSlotType.size; i < imax; ++i)
        {
            foreach (M3Slot slot in slots)
                if (slot.Active && slot.BasicType == availableSlotType[i])
                    count[i]++;

            if (count[i] > count[maxType])
                maxType = i;
        }

        return availableSlotType[maxType];
    }

    void LogMatch(MatchInfo match)
    {
        int basicCount = 0;
        int specialCount = 0;

        for (int i = 0, imax = match.slots.size; i < imax; ++i)
        {
            if (match.slots[i].Type == M3Slot.SlotType.Basic)
                basicCount++;
            else if (match.slots[i].Type == M3Slot.SlotType.Special)
                specialCount++;
        }

        LoggingManager.Instance.LogMatch(basicCount, specialCount);
    }
    
    bool ArrayContainsSlot(M3Slot[] array, M3Slot slot)
    {
        foreach ( M3Slot arrayElement in array )
        {
            if (arrayElement == slot)
                return true;
        }
        
        return false;
    }
    
    public void SetupBossVicinitySlots()
    {
        BetterList<BetterList<M3Slot>> sorted2D = Get2DSlotsSortedByColumns();
        
        // First, clear out the boss related slots.
        for(int x = 0, xmax = (int) boardDimensions.x; x < xmax; x++)
        {
            for(int y = 0, ymax = (int) boardDimensions.y; y < ymax; y++)
            {
                if(sorted2D[x][y].Type == M3Slot.SlotType.Empty && sorted2D[x][y].EmptyType == M3Slot.EmptySlotType.Boss)
                {
                    sorted2D[x][y].Type = M3Slot.SlotType.Basic;
                    sorted2D[x][y].Active = false;
                }
            }
        }
        
        // Next, find the boss slots and do work around them.
        for(int x = 0, xmax = (int) boardDimensions.x; x < xmax; x++)
        {
            for(int y = 0, ymax = (int) boardDimensions.y; y < ymax; y++)
            {
                M3Slot currSlot = sorted2D[x][y];
                
                if(currSlot.Type == M3Slot.SlotType.Conflict && currSlot.ConflictType == M3Slot.ConflictSlotType.Boss && currSlot.Active && currSlot.BossHealth > 0)
                {
                    int rangeInitX = x - ((int) currSlot.BossSize.x + 1) / 2 + 1;
                    int rangeFinalX = x + ((int) currSlot.BossSize.x + 2) / 2;
                    int rangeInitY = y - ((int) currSlot.BossSize.y + 1) / 2 + 1;
                    int rangeFinalY = y + ((int) currSlot.BossSize.y + 2) / 2;
                    
                    for(int nx = Mathf.Max(rangeInitX, 0), nxmax = Mathf.Min(rangeFinalX, (int) boardDimensions.x); nx < nxmax; nx++)
                    {
                        for(int ny = Mathf.Max(rangeInitY, 0), nymax = Mathf.Min(rangeFinalY, (int) boardDimensions.y); ny < nymax; ny++)
                        {
                            M3Slot neighborSlot = sorted2D[nx][ny];
                            
                            if(neighborSlot.Type == M3Slot.SlotType.Conflict && neighborSlot.ConflictType == M3Slot.ConflictSlotType.Boss)
                                continue;
                                
                            neighborSlot.Type = M3Slot.SlotType.Empty;
                            neighborSlot.EmptyType = M3Slot.EmptySlotType.Boss;
                            neighborSlot.AssociatedBossSlot = currSlot;
                        }
                    }
                }
            }
        }
    }
    
    public BetterList<M3Slot> TransformRandomSlotsIntoZombies(int count, float transformDelay, ref BetterList<M3Slot> validTargets)
    {
        if(validTargets == null)
        {  
            validTargets = new BetterList<M3Slot>();
            
            foreach( M3Slot curr in slots )
            {
                if( curr.Active == false || curr.AfflictionStatus == M3Slot.Affliction.Imprisoned )
                    continue;
                    
                if( curr.Type != M3Slot.SlotType.Basic && curr.Type != M3Slot.SlotType.Special )
                    continue;
            
                if(curr.Type == M3Slot.SlotType.Special && curr.SpecialType != M3Slot.SpecialSlotType.Gold && curr.SpecialType != M3Slot.SpecialSlotType.Platinum && curr.SpecialType != M3Slot.SpecialSlotType.Super )
                    continue;
                    
                validTargets.Add(curr);
            }
        }
        
        BetterList<M3Slot> returnSlots = new BetterList<M3Slot>();
        
        for(int i = 0; i < count && validTargets.size > 0; i++)
        {
            int selectedSlotIndex = UnityEngine.Random.Range(0, validTargets.size);
            M3Slot selectedSlot = validTargets[selectedSlotIndex];
            
            // Create a new instance to transform with a delay and add it to the full slot listing.
            StartCoroutine(DelayedSlotTransform(selectedSlot, transformDelay));
            
            // Remove the slot we just selected which is now being turned into a zombie.
            validTargets.RemoveAt(selectedSlotIndex);
            
            // Add the slot we transformed to the returned list.
            returnSlots.Add(selectedSlot);
        }
        
        return returnSlots;
    }
    
    IEnumerator DelayedSlotTransform(M3Slot targetSlot, float delay)
    {
        yield return new WaitForSeconds(delay);
        
        AnimateSlotClear(targetSlot, 0f);

        targetSlot.TransformSlotIntoZombie();
    }
    
    public BetterList<M3Slot> FreezeRandomSlots(int count, float freezeDelay, ref BetterList<M3Slot> validTargets)
    {
        if(validTargets == null)
        {  
            validTargets = new BetterList<M3Slot>();
            
            Dictionary<M3Slot, BetterList<AttachTile>> ownerMap = BoardOverlayer.Main.GetAllAttachedTilesBySlot();
        
            foreach( M3Slot curr in slots )
            {
                if( !curr.Active )
                    continue;
                    
                if( curr.Type != M3Slot.SlotType.Basic && curr.Type != M3Slot.SlotType.Special )
                    continue;
            
                if(curr.Type == M3Slot.SlotType.Special && curr.SpecialType != M3Slot.SpecialSlotType.Gold && curr.SpecialType != M3Slot.SpecialSlotType.Platinum && curr.SpecialType != M3Slot.SpecialSlotType.Super )
                    continue;
                   
                bool hasIce = false;
                if(ownerMap.ContainsKey(curr) == true)
                {
                    foreach(AttachTile attach in ownerMap[curr])
                    {
                        if(attach.AttachType == AttachTile.Type.Ice)
                            hasIce = true;
                    }
                }
                
                if(hasIce == true)
                    continue;
                    
                validTargets.Add(curr);
            }
        }
        
        BetterList<M3Slot> returnSlots = new BetterList<M3Slot>();
        
        for(int i = 0; i < count && validTargets.size > 0; i++)
        {
            int selectedSlotIndex = UnityEngine.Random.Range(0, validTargets.size);
            M3Slot selectedSlot = validTargets[selectedSlotIndex];
            
            // Create a new instance to freeze with a delay.
            StartCoroutine(DelayedSlotFreeze(selectedSlot, freezeDelay));
            
            // Remove the slot we just selected which is now being turned into ice.
            validTargets.RemoveAt(selectedSlotIndex);
            
            // Add the slot we transformed to the returned list.
            returnSlots.Add(selectedSlot);
        }
        
        return returnSlots;
    }
    
    IEnumerator DelayedSlotFreeze(M3Slot targetSlot, float delay)
    {
        yield return new WaitForSeconds(delay);
        
        AnimateSlot(targetSlot, "ice", 0f, "MinibossAnimations", false);

        yield return new WaitForSeconds(ACTION_WAIT_TIME);
        
        BoardOverlayer.Main.AttachIceAt(targetSlot);
    }
    
    public BetterList<M3Slot> IgniteRandomSlots(int count, float igniteDelay, ref BetterList<M3Slot> validTargets)
    {
        Dictionary<M3Slot, bool> ownerMap = BoardOverlayer.Main.GetSlotsWithAttachType(AttachTile.Type.Ice);
        
        if(validTargets == null)
        {  
            validTargets = new BetterList<M3Slot>();
        
            foreach( M3Slot curr in slots )
            {
                if( curr.Active == false || ownerMap[curr] == true )
                    continue;
                    
                if( curr.Type != M3Slot.SlotType.Basic && curr.Type != M3Slot.SlotType.Special )
                    continue;
            
                if(curr.Type == M3Slot.SlotType.Special && curr.SpecialType != M3Slot.SpecialSlotType.Gold && curr.SpecialType != M3Slot.SpecialSlotType.Platinum && curr.SpecialType != M3Slot.SpecialSlotType.Super )
                    continue;
                    
                if( curr.Coloured == true && curr.BasicType == M3Slot.BasicSlotType.Water )
                    continue;
                    
                validTargets.Add(curr);
            }
        }
        
        BetterList<M3Slot> returnSlots = new BetterList<M3Slot>();
        
        for(int i = 0; i < count && validTargets.size > 0; i++)
        {
            int selectedSlotIndex = UnityEngine.Random.Range(0, validTargets.size);
            M3Slot selectedSlot = validTargets[selectedSlotIndex];
            
            // Ignite the slot after a delay.
            StartCoroutine(DelayedSlotIgnite(selectedSlot, igniteDelay));
            if(i == 0)
                StartCoroutine(DelayedIgniteSound(igniteDelay));
            
            // Remove the slot we just selected which is now being set on fire.
            validTargets.RemoveAt(selectedSlotIndex);
            
            // Add the slot we transformed to the returned list.
            returnSlots.Add(selectedSlot);
        }
        
        
        SetFireLoopVolume();
        
        return returnSlots;
    }
    
    IEnumerator DelayedSlotIgnite(M3Slot targetSlot, float delay)
    {
        yield return new WaitForSeconds(delay);
        
        AnimateSlotClear(targetSlot, 0f);
        
        targetSlot.Type = M3Slot.SlotType.Conflict;
        targetSlot.ConflictType = M3Slot.ConflictSlotType.Fire;
    }
    
     IEnumerator DelayedIgniteSound(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        AudioController.Main.PlaySound("fire_in", false);
    }
    
    // Gets a randomized list of slots.
    public BetterList<M3Slot> TransformRandomSlots(int count, M3Slot.BasicSlotType basicType, BetterList<M3Slot> ignoreSlots)
    {
        BetterList<M3Slot> validSlots = new BetterList<M3Slot>();
        
        foreach (M3Slot slot in slots)
        {
            if (!slot.Active)
                continue;
            
            if (ignoreSlots.Contains(slot))
                continue;
                
            if ((slot.Type == M3Slot.SlotType.Basic && slot.BasicType != basicType) || (basicType == M3Slot.BasicSlotType.Water && slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Fire))
                validSlots.Add(slot);
        }
        
        BetterList<M3Slot> returnSlots = new BetterList<M3Slot>();
        
        for (int i = 0; i < count && validSlots.size > 0; ++i)
        {
            int target = UnityEngine.Random.Range(0, validSlots.size);
            var mS = validSlots[target];
            validSlots.RemoveAt(target);
            
            returnSlots.Add(mS);
        }

        return returnSlots;
    }

    // Arrange the slots in a grid configuration.
    void ArrangeSlots()
    {
        bool[] marked = new bool[slots.Length];
        Vector2[] points = new Vector2[slots.Length];

        float xMin = (boardDimensions.x * 0.5f - 0.5f) * SLOT_SIZE;
        float yMin = (boardDimensions.y * 0.5f - 0.5f) * SLOT_SIZE;

        // Determine the positions of where the slots should be.
        for (float x = 0; x < boardDimensions.x; ++x)
        {
            for (float y = 0; y < boardDimensions.y; ++y)
            {
                int index = (int) (y * boardDimensions.x + x);
                points[index] = new Vector2(x * SLOT_SIZE - xMin, y * SLOT_SIZE - yMin);
            }
        }

        // Go through all of the slots and see which ones are the closest.
        for (int i = 0, imax = slots.Length; i < imax; ++i)
        {
            int bestIndex = -1;
            float bestMag = float.MaxValue;

            for (int j = 0, jmax = slots.Length; j < jmax; ++j)
            {
                if (marked[j] == false)
                {
                    Vector2 jSlotPos = slots[j].transform.localPosition;
                    float dist = Vector2.SqrMagnitude(points[i] - jSlotPos);

                    if (dist < bestMag)
                    {
                        bestIndex = j;
                        bestMag = dist;
                    }
                }
            }

            slots[bestIndex].transform.localPosition = points[i];
            slots[bestIndex].Size = SLOT_SIZE;
            marked[bestIndex] = true;
        }
    }

    float[] GetSlotTypeWeights()
    {
        int numSlotTypes = availableSlotType.size;
        int[] numSlotPerType = new int[numSlotTypes];
        
        int activeSlots = 0;
        
        foreach(M3Slot curr in slots){
            if(curr.Active == false || curr.Coloured == false){
                continue;
            }
            
            for(int i = 0; i < numSlotTypes; i++ ){
                if(curr.BasicType == availableSlotType[i]){
                    numSlotPerType[i]++;
                    break;
                }
            }
            
            activeSlots++;
        }

        float[] slotTypeMaxWeightToMin = new float[numSlotTypes];

        for(int i = 0; i < numSlotTypes; i++){
            slotTypeMaxWeightToMin[i] = (float)numSlotPerType[i] / (float)activeSlots;
        }
        
        return slotTypeMaxWeightToMin;
    }

    // Refreshes/shuffles the basic gems.
    void RefreshBasicSlots()
    {
        Dictionary<M3Slot.BasicSlotType, int> dict = new Dictionary<M3Slot.BasicSlotType, int>();

        foreach (M3Slot slot in slots)
        {
            if (slot.Type == M3Slot.SlotType.Basic)
            {
                if (!dict.ContainsKey(slot.BasicType))
                    dict.Add(slot.BasicType, 0);

                dict[slot.BasicType]++;
            }
        }

        // Go through the slots and assign them to a random slot.
        foreach (M3Slot slot in slots)
        {
            if (slot.Type == M3Slot.SlotType.Basic)
            {
                M3Slot.BasicSlotType type = M3Slot.BasicSlotType.Ammo;
                int rand = UnityEngine.Random.Range(0, dict.Keys.Count);

                foreach (M3Slot.BasicSlotType key in dict.Keys)
                {
                    type = key;

                    if (rand == 0)
                        break;
                    else
                        rand--;
                }

                dict[type]--;
                if (dict[type] == 0)
                    dict.Remove(type);

                slot.BasicType = type;
                slot.LockBasicType = false;
            }
        }
    }

    public void RandomizeBasicSlots(bool maintainBasicSlotTypes = false)
    {
        if (maintainBasicSlotTypes)
        {
            RefreshBasicSlots();
        }
        else
        {
            for (int j = 0, jmax = slots.Length; j < jmax; ++j)
            {
                if (slots[j].Type == M3Slot.SlotType.Basic)
                {
                    slots[j].RandomizeBasicSlot();
                }
            }
        }

        // Check if there are any matches. If so alter one to avoid the match.
        // Don't change locked slots since they can't be changed.
        BetterList<MatchInfo> matches = CheckForMatches(null, null);
        int maxMatch = availableSlotType.size;
        bool[] invalidType = new bool[maxMatch];

        BetterList<BetterList<M3Slot>> sorted_y = Get2DSlotsSortedByColumns();
        
        for (int j = 0, jmax = matches.size; j < jmax; ++j) 
        {
            for (int i = 2, imax = matches[j].slots.size; i < imax; i += 3) 
            {
                M3Slot mS = matches[j].slots[i];
                
                if(mS.LockBasicType == true)
                {
                    if(matches[j].slots[i - 1].LockBasicType == false)
                    {
                        mS = matches[j].slots[i - 1];
                        i--;
                    }
                    else if(matches[j].slots[i - 2].LockBasicType == false)
                    {
                        mS = matches[j].slots[i - 2];
                        i-=2;
                    }
                    else
                    {
                        continue;
                    }
                }
                
                // Find the adjacent slots.
                M3Slot left = FindAdjacentSlot(sorted_y, mS, 0, 1);
                M3Slot right= FindAdjacentSlot(sorted_y, mS, 0, -1);
                M3Slot above = FindAdjacentSlot(sorted_y, mS, -1, 0);
                M3Slot below = FindAdjacentSlot(sorted_y, mS, 1, 0);

                // Find the far adjacent slots.
                M3Slot farLeft = FindAdjacentSlot(sorted_y, mS, 0, 2);
                M3Slot farRight= FindAdjacentSlot(sorted_y, mS, 0, -2);
                M3Slot farAbove = FindAdjacentSlot(sorted_y, mS, -2, 0);
                M3Slot farBelow = FindAdjacentSlot(sorted_y, mS, 2, 0);

                M3Slot[] near = {left, right, above, below};
                M3Slot[] far = {farLeft, farRight, farAbove, farBelow};

                // Unmark all the materials so far.
                for ( int i2 = 0; i2 < maxMatch; i2++)
                    invalidType[i2] = false;

                // Mark the current material as invalid.
                int typeIndex = IndexOfType(mS.BasicType);
                if (typeIndex >= 0)
                    invalidType[typeIndex] = true;

                // Check the far left and far right materials.
                for (int i2 = 0; i2 < 4; i2++) 
                {
                    if (near[i2] != null && near[i2].Coloured && near[i2].Active && far[i2] != null && far[i2].Coloured && far[i2].Active && near[i2].BasicType == far[i2].BasicType) 
                    {
                        typeIndex = IndexOfType(near[i2].BasicType);
                        if (typeIndex >= 0)
                            invalidType[typeIndex] = true;
                    }
                }

                // Also mark an invalid material for a T type match.
                if (near[0] != null && near[0].Coloured && near[0].Active && near[1] != null && near[1].Coloured && near[1].Active && near[0].BasicType == near[1].BasicType) 
                {
                    typeIndex = IndexOfType(near[0].BasicType);
                    if (typeIndex >= 0)
                        invalidType[typeIndex] = true;
                }
                if (near[2] != null && near[2].Coloured && near[2].Active && near[3] != null && near[3].Coloured && near[3].Active && near[2].BasicType == near[3].BasicType)
                {
                    typeIndex = IndexOfType(near[2].BasicType);
                    if (typeIndex >= 0)
                        invalidType[typeIndex] = true;
                }
                
                //Find how many types are valid to change the color to, according to the "invalidType" array.
                int validCnt = maxMatch;
                for ( int i2 = 0; i2 < maxMatch; i2++) {
                    if (invalidType[i2] == true) {
                        validCnt--;
                    }
                }
                
                //Seek a new type for the match.
                int pickValidSlotType = UnityEngine.Random.Range(0, validCnt);
                for (int i2 = 0; i2 < maxMatch; i2++) {
                    
                    //skip until move ahead until we reach the selected Slot type.
                    if (invalidType[i2] == false) {
                        pickValidSlotType--;
                    }

                    if (pickValidSlotType < 0) {
                        mS.BasicType = availableSlotType[i2];
                        break;
                    }
                }
            }
        }
    }
    
    int IndexOfType(M3Slot.BasicSlotType type) {
        for ( int i = 0; i < availableSlotType.size; i++) {
            if ( availableSlotType[i] == type) {
                return i;
            }
        }
        
        if(Debug.isDebugBuild == true)
        {
            Debug.Log("M3Board::IndexOfType Error - Type not found.");
        }
        return -1;
    }
}
