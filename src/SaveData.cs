/*
 * Keeps player progress in static fields and dictionaries and writes it to PlayerPrefs:
 * per-package level scores, stars and highest gate, power-up counts and limits, one-time deal
 * claims, lives, credits and lifetime totals. Mutators change the in-memory state and call Save,
 * which flattens everything into parallel arrays through SavePref and then raises
 * OnSaveDataChanged. Load reads those arrays back into the dictionaries and then calls
 * UpdateLives, which grants lives earned while the game was closed. It also merges progress with a
 * web service, counts three-star wins to decide when to show a rating prompt, and allows one life
 * gift per friend per day.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SaveData
{
    #region Constants

    /// <summary>
    /// Seconds between regenerated lives: 1200 s is 20 minutes, so refilling from 0 to 5 lives
    /// takes 100 minutes.
    /// </summary>
    public const int LIFE_REGEN_SECONDS = 1200;
    /// <summary>
    /// The Lives setter clamps to this cap, and UpdateLives stops regenerating once it is reached.
    /// </summary>
    public const int LIFE_MAXIMUM = 5;
    public const string IAP_EXTRA_LIVES = "com.renvilia.ZombieMadness.ExtraLives";
    /// <summary>
    /// Every upgraded power-up limit is set to this value; it replaces the old limit rather than
    /// adding to it.
    /// </summary>
    private const int BACKPACK_UPGRADE_LIMIT = 999;

    /// <summary>
    /// Keys into OneTimeDeals, used with ClaimDeal and CheckDealHistory.
    /// </summary>
    public const string OTD_FREE_HAMMER = "OTD_FREE_HAMMER";
    public const string OTD_FREE_GRENADE = "OTD_FREE_GRENADE";
    public const string OTD_FREE_PROTECTOR = "OTD_FREE_PROTECTOR";

    /// <summary>
    /// PlayerPrefs key prefix; GameInfo.Version is appended, so the three-star win count starts
    /// from zero for each game version.
    /// </summary>
    private const string THREE_STAR_WIN_COUNT = "ThreeStarWinCount";
    private const string LAST_REVIEWED_VERSION = "LastReviewedVersion";
    /// <summary>
    /// Three-star wins within one version before ShouldAskForReview returns true;
    /// CheckAndCountVictory stops counting once this is reached.
    /// </summary>
    private const int WIN_COUNT_FOR_REVIEW = 10;

    /// <summary>
    /// Followed by the friend's user Id to form the PlayerPrefs key holding the time a life was
    /// last gifted to that friend.
    /// </summary>
    private const string LEADERBOARD_GIFT_PREFIX = "LeaderboardGiftUser_";

    #endregion

    #region Public members

    /// <summary>
    /// Progress for one puzzle package: level number to best score and to best stars, plus the
    /// highest gate reached. The two dictionaries are filled independently, so a level can have a
    /// score entry without a star entry.
    /// </summary>
    public class PackageSaveData
    {
        public int HighestGate;
        public Dictionary<int, int> LevelScores = new Dictionary<int, int>();
        public Dictionary<int, int> LevelStars = new Dictionary<int, int>();
    }

    /// <summary>
    /// Callback passed to AddPowerUpInventory; it receives true once the quantity has been added
    /// and saved.
    /// </summary>
    public delegate void AddPowerUpDelegate( bool added );

    public delegate void OnSaveDataChangedDelegate();

    /// <summary>
    /// Raised by Save after every write to PlayerPrefs, so listeners see data that has already been
    /// persisted.
    /// </summary>
    public static event OnSaveDataChangedDelegate OnSaveDataChanged;

    /// <summary>
    /// Keyed by package name. GetSaveDataForPackage creates missing entries on demand, so read
    /// paths that must not create one check HasSaveDataForPackage first.
    /// </summary>
    public static Dictionary<string, PackageSaveData> packageSaveData = new Dictionary<string, PackageSaveData>();

    public static int Lives
    {
        get { return mLives; }
        set
        {
            // Leaving a full stock starts the regen timer: at 5 lives, setting 4 stores nextLife
            // as now plus 1200 s. Below the cap the running timer is kept, so losing a second life
            // does not push it back.
            if ( mLives == LIFE_MAXIMUM && value < mLives )
            {
                PlayerPrefs.SetString( "nextLife", DateTimeString( DateTime.Now.AddSeconds( LIFE_REGEN_SECONDS ) ) );
            }

            // Values above the cap are clamped, e.g. 7 becomes 5; every assignment saves all data.
            mLives = Mathf.Min( value, LIFE_MAXIMUM );
            Save();
        }
    }

    /// <summary>
    /// Seconds until the next life as computed by UpdateLives; a plain field that is not persisted.
    /// </summary>
    public static int RegenCounter;

    /// <summary>
    /// Unlike Lives, this setter and the CapacityUpgrades setter do not save; the value reaches
    /// PlayerPrefs with the next Save.
    /// </summary>
    public static int Credits
    {
        get { return mCredits; }
        set { mCredits = value; }
    }

    public static int CapacityUpgrades
    {
        get { return mCapacityUpgrades; }
        set { mCapacityUpgrades = value; }
    }

    /// <summary>
    /// Power-up ID to owned quantity; SavePref writes it as two parallel arrays.
    /// </summary>
    public static Dictionary<string, int> PowerUpsDict = new Dictionary<string, int>();
    /// <summary>
    /// Power-up ID to carrying capacity; an ID missing here gets
    /// PowerUps.DefaultCapacityForPowerupID on its first read.
    /// </summary>
    public static Dictionary<string, int> PowerUpsLimitDict = new Dictionary<string, int>();
    /// <summary>
    /// Deal ID to claimed flag; CheckDealHistory adds a false entry the first time it sees an ID.
    /// </summary>
    public static Dictionary<string, bool> OneTimeDeals = new Dictionary<string, bool>();

    #endregion

    #region Private members

    /// <summary>
    /// Backing fields. LoadPref writes mLives directly, so loading runs neither the Lives setter's
    /// timer logic nor a Save.
    /// </summary>
    private static int mLives = 0;
    private static int mCredits = 0;
    private static int mCapacityUpgrades = 0;

    /// <summary>
    /// Lifetime totals persisted by SavePref; their public properties save on every assignment.
    /// </summary>
    private static int mZombiesKilled = 0;
    private static int mBossesKilled = 0;
    private static int mSniperShotsUsed = 0;
    private static int mGrenadesUsed = 0;
    private static int mBodyguardsUsed = 0;

    /// <summary>
    /// Parsed gift times per friend Id, filled lazily by HasGifted from PlayerPrefs.
    /// </summary>
    private static Dictionary<string, DateTime> lastGiftedDict = new Dictionary<string, DateTime>();

    private static void TriggerSaveDataChanged()
    {
        // The event is null when nobody has subscribed; invoking it then would throw.
        if ( OnSaveDataChanged != null )
        {
            OnSaveDataChanged();
        }
    }

    private static bool HasSaveDataForPackage( PuzzlePackage package )
    {
        // Checks only, without creating an entry as GetSaveDataForPackage does.
        return packageSaveData.ContainsKey( package.name );
    }

    private static PackageSaveData GetSaveDataForPackage( PuzzlePackage package )
    {
        return GetSaveDataForPackage( package.name );
    }

    private static PackageSaveData GetSaveDataForPackage( string packageName )
    {
        // An unknown name gets an empty entry, so callers never receive null; that entry is also
        // written out by the next Save.
        if ( !packageSaveData.ContainsKey( packageName ) )
        {
            packageSaveData.Add( packageName, new PackageSaveData() );
        }

        return packageSaveData[packageName];
    }

    #endregion

    #region Core game mechanics

    /// <summary>
    /// Keeps only the best score per level: a new score replaces the stored one only if strictly
    /// higher, e.g. stored 500 ignores 500 and takes 600. shouldSave false lets batch callers such
    /// as UnlockLevels write once at the end. The package entry is created if missing.
    /// </summary>
    public static void SaveScore( PuzzleData levelData, int score, bool shouldSave = true )
    {
        if ( GetSaveDataForPackage( levelData.Package ).LevelScores.ContainsKey( levelData.Level ) )
        {
            if ( score > GetSaveDataForPackage( levelData.Package ).LevelScores[levelData.Level] )
            {
                // Removed and re-added below because Dictionary.Add throws on an existing key.
                GetSaveDataForPackage( levelData.Package ).LevelScores.Remove( levelData.Level );
            }
            else
            {
                if ( Debug.isDebugBuild ) Debug.Log( "Higher high score exists" );
                return;
            }
        }

        GetSaveDataForPackage( levelData.Package ).LevelScores.Add( levelData.Level, score );
        if ( Debug.isDebugBuild ) Debug.Log( "Registering new high score" );

        // Skipped when the stored score was kept, because the early return above exits first.
        if ( shouldSave ) Save();
    }

    /// <summary>
    /// Returns 0 for an unplayed level; checking HasSaveDataForPackage first keeps this read from
    /// creating an empty package entry.
    /// </summary>
    public static int GetScore( PuzzleData levelData )
    {
        if ( HasSaveDataForPackage( levelData.Package ) && GetSaveDataForPackage( levelData.Package ).LevelScores.ContainsKey( levelData.Level ) )
        {
            return GetSaveDataForPackage( levelData.Package ).LevelScores[levelData.Level];
        }
        return 0;
    }

    /// <summary>
    /// Same keep-the-best rule as SaveScore, applied to stars on their own, so a level's best stars
    /// can come from a different play than its best score.
    /// </summary>
    public static void SaveStars( PuzzleData levelData, int stars, bool shouldSave = true )
    {
        if ( GetSaveDataForPackage( levelData.Package ).LevelStars.ContainsKey( levelData.Level ) )
        {
            if ( stars > GetSaveDataForPackage( levelData.Package ).LevelStars[levelData.Level] )
            {
                GetSaveDataForPackage( levelData.Package ).LevelStars.Remove( levelData.Level );
            }
            else
            {
                if ( Debug.isDebugBuild ) Debug.Log( "Higher star score exists" );
                return;
            }

        }

        GetSaveDataForPackage( levelData.Package ).LevelStars.Add( levelData.Level, stars );
        if ( Debug.isDebugBuild ) Debug.Log( "Registering new star score" );

        if ( shouldSave ) Save();
    }

    public static int GetStars( PuzzleData levelData )
    {
        if ( HasSaveDataForPackage( levelData.Package ) && GetSaveDataForPackage( levelData.Package ).LevelStars.ContainsKey( levelData.Level ) )
        {
            return GetSaveDataForPackage( levelData.Package ).LevelStars[levelData.Level];
        }
        return 0;
    }

    /// <summary>
    /// Only raises the stored gate, e.g. stored 3 and level 2 keeps 3; it saves either way.
    /// </summary>
    public static void SaveHighestGate( PuzzlePackage package, int level )
    {
        if ( GetSaveDataForPackage( package ).HighestGate < level )
        {
            GetSaveDataForPackage( package ).HighestGate = level;
        }

        // Also persists the package entry that the lookup above may have just created.
        Save();
    }

    public static int GetHighestGate( PuzzlePackage package )
    {
        if ( HasSaveDataForPackage( package ) )
        {
            return GetSaveDataForPackage( package ).HighestGate;
        }
        return 0;
    }

    /// <summary>
    /// Highest level number with a stored score, found by scanning every key because the dictionary
    /// has no order; 0 when the package has no data.
    /// </summary>
    public static int GetHighestLevel( PuzzlePackage package )
    {
        int highestLevel = 0;

        if ( HasSaveDataForPackage( package ) )
        {
            foreach ( int level in GetSaveDataForPackage( package ).LevelScores.Keys )
            {
                if ( level > highestLevel )
                {
                    highestLevel = level;
                }
            }
        }

        return highestLevel;
    }

    /// <summary>
    /// Sums best stars over levels that have star entries and that the package still defines; a
    /// level whose data is gone adds nothing.
    /// </summary>
    public static int GetTotalStars( PuzzlePackage package )
    {
        int starCount = 0;
        if ( HasSaveDataForPackage( package ) )
        {
            foreach ( int level in GetSaveDataForPackage( package ).LevelStars.Keys )
            {
                // GetStars needs a PuzzleData, so each stored level number is turned back into the
                // package's level data.
                PuzzleData puzzleData = package.GetLevelData( level );
                if ( puzzleData != null )
                {
                    starCount += GetStars( puzzleData );
                }
            }
        }

        return starCount;
    }

    /// <summary>
    /// Each lifetime counter saves on every assignment, so a single increment writes all
    /// PlayerPrefs data.
    /// </summary>
    public static int TotalZombiesKilled
    {
        get { return mZombiesKilled; }
        set
        {
            mZombiesKilled = value;
            Save();
        }
    }

    public static int TotalBossesKilled
    {
        get { return mBossesKilled; }
        set
        {
            mBossesKilled = value;
            Save();
        }
    }

    public static int TotalSniperShotsUsed
    {
        get { return mSniperShotsUsed; }
        set
        {
            mSniperShotsUsed = value;
            Save();
        }
    }

    public static int TotalGrenadesUsed
    {
        get { return mGrenadesUsed; }
        set
        {
            mGrenadesUsed = value;
            Save();
        }
    }

    public static int TotalBodyguardsUsed
    {
        get { return mBodyguardsUsed; }
        set
        {
            mBodyguardsUsed = value;
            Save();
        }
    }
    #endregion

    #region Powerups Save/Load Items

    /// <summary>
    /// Replaces any existing quantity without clamping to the item's limit, then saves.
    /// </summary>
    public static void SetPowerUpInventory( string item, int qty )
    {
        if ( PowerUpsDict.ContainsKey( item ) )
        {
            PowerUpsDict.Remove( item );
        }

        PowerUpsDict.Add( item, qty );

        Save();
    }

    /// <summary>
    /// An unknown ID is registered with 0 so it appears in the next Save; this method does not save
    /// by itself.
    /// </summary>
    public static int GetPowerUpInventory( string item )
    {
        if ( PowerUpsDict.ContainsKey( item ) )
        {
            return PowerUpsDict[item];
        }
        else
        {
            PowerUpsDict.Add( item, 0 );
            return 0;
        }
    }

    /// <summary>
    /// Converts the type to its item ID, adds to the current count and saves; the callback, when
    /// given, receives true.
    /// </summary>
    public static void AddPowerUpInventory( PowerUps.Type type, int add, AddPowerUpDelegate onAddPowerUp = null )
    {

        string itemID = PowerUps.TypeToID( type );

        int amount = GetPowerUpInventory( itemID );

        SetPowerUpInventory( itemID, amount + add );

        if ( onAddPowerUp != null ) onAddPowerUp( true );

        Save();
    }

    /// <summary>
    /// Subtracts only when the current count is above 0; at 0 nothing changes, though the data is
    /// still saved.
    /// </summary>
    public static void RemovePowerUpInventory( string item, int qty )
    {
        if ( GetPowerUpInventory( item ) > 0 )
        {
            SetPowerUpInventory( item, GetPowerUpInventory( item ) - qty );
        }

        Save();
    }
    #endregion

    #region Powerup Capacity Save/Load Items

    public static void SetPowerUpLimit( string item, int qty )
    {
        if ( PowerUpsLimitDict.ContainsKey( item ) )
        {
            PowerUpsLimitDict.Remove( item );
        }

        PowerUpsLimitDict.Add( item, qty );
        Save();
    }

    /// <summary>
    /// Seeds a missing limit from PowerUps.DefaultCapacityForPowerupID; the seeded value is stored
    /// only by the next Save.
    /// </summary>
    public static int GetPowerUpLimit( string item )
    {
        if ( !PowerUpsLimitDict.ContainsKey( item ) )
        {
            PowerUpsLimitDict.Add( item, PowerUps.DefaultCapacityForPowerupID( item ) );
        }

        return PowerUpsLimitDict[item];
    }

    /// <summary>
    /// Sets the three game power-ups' limits to BACKPACK_UPGRADE_LIMIT and counts the upgrade;
    /// calling it again keeps the limits at 999 but still increments CapacityUpgrades.
    /// </summary>
    public static void UpgradePowerUpLimits()
    {
        UpgradePowerUpLimit( "pu_game_hammer" );
        UpgradePowerUpLimit( "pu_game_grenade" );
        UpgradePowerUpLimit( "pu_game_reinforce" );
        CapacityUpgrades++;
        Save();
    }

    private static void UpgradePowerUpLimit( string item )
    {
        int oldLimit = GetPowerUpLimit( item );

        // The new limit is the fixed constant, whatever the previous limit was.
        int newLimit = BACKPACK_UPGRADE_LIMIT;

        SetPowerUpLimit( item, newLimit );
    }
    #endregion

    #region One Time Deal Save/Load Items

    /// <summary>
    /// Marks a deal claimed, adding the ID if unseen, and saves.
    /// </summary>
    public static void ClaimDeal( string item )
    {
        if ( OneTimeDeals.ContainsKey( item ) )
        {
            OneTimeDeals[item] = true;
        }
        else
        {
            OneTimeDeals.Add( item, true );
        }
        Save();
    }

    /// <summary>
    /// True only after ClaimDeal; an unseen ID is recorded as unclaimed and saved, so this query
    /// writes data.
    /// </summary>
    public static bool CheckDealHistory( string item )
    {
        if ( OneTimeDeals.ContainsKey( item ) )
        {
            return OneTimeDeals[item];
        }
        else
        {
            OneTimeDeals.Add( item, false );
            Save();
            return false;
        }
    }

    #endregion

    #region Lives

    /// <summary>
    /// Grants the lives earned since the stored nextLife time and sets RegenCounter to the seconds
    /// left until the next one. A missing nextLife key means no timer has ever been stored, so full
    /// lives are granted and the timer starts.
    /// </summary>
    public static void UpdateLives()
    {
        if ( !PlayerPrefs.HasKey( "nextLife" ) )
        {

            // grant first life
            Lives = LIFE_MAXIMUM;
            RegenCounter = 0;
            PlayerPrefs.SetInt( "playerLives", Lives );

            // The next life is due one interval from now even though lives are already full; while
            // at the cap UpdateLives returns early and leaves it untouched.
            DateTime nextLife = DateTime.Now.AddSeconds( LIFE_REGEN_SECONDS );
            PlayerPrefs.SetString( "nextLife", DateTimeString( nextLife ) );
            if ( Debug.isDebugBuild ) Debug.Log( "Granted Life - Next Life at " + nextLife.ToString() );

            PlayerPrefs.Save();
            return;
        }

        // if (Lives == maximum) break, no regen time required
        if ( Lives >= LIFE_MAXIMUM )
        {
            return;
        }

        // Parsed with the exact format DateTimeString writes; text in another format makes
        // ParseExact throw FormatException.
        DateTime lastLifeDateTime = DateTime.ParseExact( PlayerPrefs.GetString( "nextLife" ), "MM/dd/yyyy HH:mm:ss", null );

        // apply new lives
        while ( Lives < LIFE_MAXIMUM && DateTime.Compare( DateTime.Now, lastLifeDateTime ) > 0 )
        {
            // Goes through the Lives setter, which below the cap leaves nextLife alone and saves
            // the new count.
            Lives++;
            lastLifeDateTime = lastLifeDateTime.AddSeconds( LIFE_REGEN_SECONDS );

            if ( Lives >= LIFE_MAXIMUM )
            {
                // if we have 5 lives then just add to the current time instead of progressing regen time
                lastLifeDateTime = DateTime.Now.AddSeconds( LIFE_REGEN_SECONDS );
            }

            // Stored and flushed after each grant, so the persisted time always matches the lives
            // already granted.
            PlayerPrefs.SetString( "nextLife", DateTimeString( lastLifeDateTime ) );
            if ( Debug.isDebugBuild ) Debug.Log( "Granted Life - Next Life at " + lastLifeDateTime.ToString() );
            PlayerPrefs.Save();
        }

        // After the cap is reached inside the loop, the target is now plus the interval, so this
        // comes out at about LIFE_REGEN_SECONDS.
        TimeSpan timeDifference = lastLifeDateTime.Subtract( DateTime.Now );
        RegenCounter = (int)timeDifference.TotalSeconds;
    }

    //format the timestamp with the same format
    private static string DateTimeString( DateTime dateTime )
    {
        // Uses 24-hour HH, so afternoon times parse back without an AM/PM marker.
        return dateTime.ToString( "MM/dd/yyyy HH:mm:ss" );
    }

    #endregion

    #region General Save/Load

    /// <summary>
    /// Every mutator ends here: all caches are written to PlayerPrefs first, then listeners are
    /// notified.
    /// </summary>
    public static void Save()
    {
        SavePref();

        TriggerSaveDataChanged();
    }

    /// <summary>
    /// Reads persisted data into the static caches. Power-up, limit and deal entries are inserted
    /// or overwritten, while level scores and stars are added with Dictionary.Add into each
    /// package's entry.
    /// </summary>
    public static void Load()
    {
        // level save data
        BetterList<string> packages = new BetterList<string>();
        Dictionary<string, BetterList<int>> levels = new Dictionary<string, BetterList<int>>();
        Dictionary<string, BetterList<int>> scoreList = new Dictionary<string, BetterList<int>>();
        Dictionary<string, BetterList<int>> starList = new Dictionary<string, BetterList<int>>();
        Dictionary<string, int> highestGateList = new Dictionary<string, int>();

        // powerup inventory save data
        BetterList<string> itemIdList = new BetterList<string>();
        BetterList<int> itemQtyList = new BetterList<int>();

        // powerup max capacity save data
        BetterList<string> itemLimitTags = new BetterList<string>();
        BetterList<int> itemLimitQty = new BetterList<int>();

        // one time deal save data
        BetterList<string> otdIdList = new BetterList<string>();
        BetterList<bool> otdClaimedList = new BetterList<bool>();

        // Fills the local lists from PlayerPrefs; index i of each ID list pairs with index i of
        // its value list.
        LoadPref( ref packages, ref levels, ref scoreList, ref starList, ref highestGateList, ref itemIdList, ref itemQtyList, ref itemLimitTags, ref itemLimitQty, ref otdIdList, ref otdClaimedList );

        // cache level data
        foreach ( string package in packages )
        {
            // Creates the package entry even when it has no levels, so each saved package, or
            // MasterDK when none is saved, appears in packageSaveData.
            PackageSaveData save = GetSaveDataForPackage( package );
            for ( int i = 0; i < levels[package].size; i++ )
            {
                // Scores and stars are matched to level numbers by their index position in the
                // loaded lists.
                save.LevelScores.Add( levels[package][i], scoreList[package][i] );
                save.LevelStars.Add( levels[package][i], starList[package][i] );
                // Assigned inside the level loop, so a package with no saved levels keeps
                // HighestGate 0.
                save.HighestGate = highestGateList[package];
            }
        }

        // cache powerup inventory data
        for ( int i = 0; i < itemIdList.size; i++ )
        {
            if ( PowerUpsDict.ContainsKey( itemIdList[i] ) )
            {
                PowerUpsDict[itemIdList[i]] = itemQtyList[i];
            }
            else
            {
                PowerUpsDict.Add( itemIdList[i], itemQtyList[i] );
            }
        }

        // cache powerup capacity data
        for ( int i = 0; i < itemLimitTags.size; i++ )
        {
            if ( PowerUpsLimitDict.ContainsKey( itemLimitTags[i] ) )
            {
                PowerUpsLimitDict[itemLimitTags[i]] = itemLimitQty[i];
            }
            else
            {
                PowerUpsLimitDict.Add( itemLimitTags[i], itemLimitQty[i] );
            }
        }

        // cache one time deals data
        for ( int i = 0; i < otdIdList.size; i++ )
        {
            if ( OneTimeDeals.ContainsKey( otdIdList[i] ) )
            {
                OneTimeDeals[otdIdList[i]] = otdClaimedList[i];
            }
            else
            {
                OneTimeDeals.Add( otdIdList[i], otdClaimedList[i] );
            }
        }
        // Runs after mLives has been read so regeneration counts from the persisted nextLife time.
        UpdateLives();
    }
    #endregion

    #region Web Save/Load

    /// <summary>
    /// Resets progress and saves it: levels, deals, coins, credits, lives, upgrades, limits, map
    /// and lifetime totals. Power-up quantities in PowerUpsDict are left as they are.
    /// </summary>
    public static void ClearSaveFile()
    {
        // Each package stays, emptied, so that the save writes its levels over the old ones.
        foreach ( string package in new List<string>( packageSaveData.Keys ) )
        {
            packageSaveData[package] = new PackageSaveData();
        }
        // Cleared outright, so every deal reads as unclaimed and CheckDealHistory adds it back on
        // first use.
        OneTimeDeals.Clear();

        // Coins are reset through CurrencyManager, separately from Credits.
        SingletonMonoBehaviour<CurrencyManager>.Instance.ResetCoins();
        Credits = 0;
        // Setting the cap through the property also saves once; the steps after it are written by
        // the final Save.
        Lives = LIFE_MAXIMUM;
        CapacityUpgrades = 0;

        SetPowerUpLimit( "pu_game_hammer", PowerUps.DefaultCapacityForPowerupID( "pu_game_hammer" ) );
        SetPowerUpLimit( "pu_game_grenade", PowerUps.DefaultCapacityForPowerupID( "pu_game_grenade" ) );
        SetPowerUpLimit( "pu_game_reinforce", PowerUps.DefaultCapacityForPowerupID( "pu_game_reinforce" ) );

        // Written straight to PlayerPrefs, where the CurrentMap property reads it.
        PlayerPrefs.SetInt( "currentMap", 1 );

        // Backing fields are used so the five resets do not each trigger a Save.
        mZombiesKilled = 0;
        mBossesKilled = 0;
        mSniperShotsUsed = 0;
        mGrenadesUsed = 0;
        mBodyguardsUsed = 0;
        Save();
    }


    // Unlock phat levels cheat
    public static void UnlockLevels( PuzzlePackage package, int upToLevel )
    {
        // iterate over all levels in the package
        for ( int i = 1; i <= upToLevel; i++ )
        {
            // check if the current level doesn't have data
            if ( !GetSaveDataForPackage( package ).LevelScores.ContainsKey( i ) && package.GetLevelData( i ) != null )
            {

                // add a high score and star score to the package
                SaveScore( package.GetLevelData( i ), 1337, false );
                // Only levels without a score get these values; since SaveStars keeps the best, a
                // higher star entry already stored stays.
                SaveStars( package.GetLevelData( i ), 1, false );
            }
        }

        // actually save the data (rather than multiple times per loop iteration)
        Save();
    }

    /// <summary>
    /// Sets fixed counts, replacing whatever was held, e.g. 10 hammers become 6; each set also
    /// saves.
    /// </summary>
    public static void RestockPowerups()
    {
        SetPowerUpInventory( "pu_game_hammer", 6 );
        SetPowerUpInventory( "pu_game_grenade", 4 );
        SetPowerUpInventory( "pu_game_reinforce", 2 );

        Save();
    }

    /// <summary>
    /// Flattens all caches into arrays, writes them to PlayerPrefs and flushes. Level data takes
    /// two passes: dictionaries into per-package lists, then lists into arrays. The package named
    /// MasterDK uses unprefixed keys, any other package prefixes its keys with its name and an
    /// underscore, and savedPackages records the names so LoadPref can rebuild the keys.
    /// </summary>
    private static void SavePref()
    {
        /////////////////
        // LEVEL DATA CONVERSION //
        /////////////////
        BetterList<string> packagesList = new BetterList<string>();
        Dictionary<string, BetterList<int>> levelsDictionary = new Dictionary<string, BetterList<int>>();
        Dictionary<string, BetterList<int>> scoreDictionary = new Dictionary<string, BetterList<int>>();
        Dictionary<string, BetterList<int>> starsDictionary = new Dictionary<string, BetterList<int>>();
        Dictionary<string, int> highestGateDictionary = new Dictionary<string, int>();
        //Convert Save Data into separate lists
        foreach ( string package in packageSaveData.Keys )
        {
            packagesList.Add( package );
            levelsDictionary.Add( package, new BetterList<int>() );
            scoreDictionary.Add( package, new BetterList<int>() );
            starsDictionary.Add( package, new BetterList<int>() );
            // Level numbers and scores come from one enumeration, so index j pairs a level with
            // its score; stars come from LevelStars' own enumeration.
            foreach ( KeyValuePair<int, int> level in GetSaveDataForPackage( package ).LevelScores )
            {
                levelsDictionary[package].Add( level.Key );
                scoreDictionary[package].Add( level.Value );
            }

            foreach ( KeyValuePair<int, int> level in GetSaveDataForPackage( package ).LevelStars )
            {
                starsDictionary[package].Add( level.Value );
            }

            highestGateDictionary.Add( package, GetSaveDataForPackage( package ).HighestGate );
        }



        ///////////////////////
        // INVENTORY DATA CONVERSION //
        ///////////////////////
        BetterList<string> itemIdList = new BetterList<string>();
        BetterList<int> itemQtyList = new BetterList<int>();
        foreach ( KeyValuePair<string, int> item in PowerUpsDict )
        {
            itemIdList.Add( item.Key );
            itemQtyList.Add( item.Value );
        }

        /////////////////////
        // PUSIZE DATA CONVERSION //
        /////////////////////
        BetterList<string> itemLimitTags = new BetterList<string>();
        BetterList<int> itemLimitQty = new BetterList<int>();
        foreach ( KeyValuePair<string, int> item in PowerUpsLimitDict )
        {
            itemLimitTags.Add( item.Key );
            itemLimitQty.Add( item.Value );
        }


        ///////////////////////
        // ONE TIME DEAL DATA CONVERSION //
        ///////////////////////
        BetterList<string> otdIdList = new BetterList<string>();
        BetterList<bool> otdClaimedList = new BetterList<bool>();
        foreach ( KeyValuePair<string, bool> otd in OneTimeDeals )
        {
            otdIdList.Add( otd.Key );
            otdClaimedList.Add( otd.Value );
        }



        /////////////////////
        // LEVEL DATA SAVE //
        /////////////////////
        string[] packages = new string[packagesList.size];
        for ( int i = 0; i < packagesList.size; i++ )
        {
            packages[i] = packagesList[i];
            int[] levels = new int[levelsDictionary[packagesList[i]].size];
            int[] scores = new int[scoreDictionary[packagesList[i]].size];
            int[] stars = new int[starsDictionary[packagesList[i]].size];
            int gate = highestGateDictionary[packagesList[i]];
            // levels is sized from the level list but filled up to the score count; both lists
            // come from LevelScores, so their sizes are equal.
            for ( int j = 0; j < scoreDictionary[packagesList[i]].size; j++ )
            {
                levels[j] = levelsDictionary[packagesList[i]][j];
                scores[j] = scoreDictionary[packagesList[i]][j];
            }

            for ( int k = 0; k < starsDictionary[packagesList[i]].size; k++ )
            {
                stars[k] = starsDictionary[packagesList[i]][k];
            }

            // The empty if only discards the bool PlayerPrefsX returns. For a package named Bonus
            // the keys would be Bonus_levelIDs, Bonus_levelScores, Bonus_levelStars and
            // Bonus_highestGate.
            if ( PlayerPrefsX.SetIntArray( packagesList[i] == "MasterDK" ? "levelIDs" : packagesList[i] + "_levelIDs", levels ) ) { }
            if ( PlayerPrefsX.SetIntArray( packagesList[i] == "MasterDK" ? "levelScores" : packagesList[i] + "_levelScores", scores ) ) { }
            if ( PlayerPrefsX.SetIntArray( packagesList[i] == "MasterDK" ? "levelStars" : packagesList[i] + "_levelStars", stars ) ) { }
            PlayerPrefs.SetInt( packagesList[i] == "MasterDK" ? "highestGate" : packagesList[i] + "_highestGate", gate );
        }
        // LoadPref starts from this list to find every package's keys.
        if ( PlayerPrefsX.SetStringArray( "savedPackages", packages ) ) { }

        //For Powerup Inventory
        string[] itemIds = new string[itemIdList.size];
        int[] itemQtys = new int[itemQtyList.size];

        //For Powerup Size
        string[] itemLimitKeys = new string[itemLimitTags.size];
        int[] itemLimitValues = new int[itemLimitQty.size];

        //For One Time Deal
        string[] otdIdKeys = new string[otdIdList.size];
        bool[] otdClaimedValues = new bool[otdClaimedList.size];
        for ( int i = 0; i < itemIdList.size; i++ )
        {
            itemIds[i] = itemIdList[i];
            itemQtys[i] = itemQtyList[i];
        }

        for ( int i = 0; i < itemLimitTags.size; i++ )
        {
            itemLimitKeys[i] = itemLimitTags[i];
            itemLimitValues[i] = itemLimitQty[i];
        }

        for ( int i = 0; i < otdIdList.size; i++ )
        {
            otdIdKeys[i] = otdIdList[i];
            otdClaimedValues[i] = otdClaimedList[i];
        }


        ///////////////////////////
        // INVENTORY DATA SAVE //
        ///////////////////////////
        if ( PlayerPrefsX.SetStringArray( "itemIDs", itemIds ) ) { }
        if ( PlayerPrefsX.SetIntArray( "itemQtys", itemQtys ) ) { }


        /////////////////////////
        // PUSIZE DATA SAVE //
        /////////////////////////
        if ( PlayerPrefsX.SetStringArray( "itemLimitTags", itemLimitKeys ) ) { }
        if ( PlayerPrefsX.SetIntArray( "itemLimitQty", itemLimitValues ) ) { }

        /////////////////////////
        // ONE TIME DEAL SAVE //
        /////////////////////////
        if ( PlayerPrefsX.SetStringArray( "otdIDs", otdIdKeys ) ) { }
        if ( PlayerPrefsX.SetBoolArray( "otdClaimed", otdClaimedValues ) ) { }

        // Prefs
        PlayerPrefs.SetInt( "credits", Credits );
        // Lives is stored as a plain int; its nextLife timestamp is written separately by the
        // Lives setter and UpdateLives.
        PlayerPrefs.SetInt( "playerLives", Lives );
        PlayerPrefs.SetInt( "capacityUpgrades", CapacityUpgrades );

        PlayerPrefs.SetInt( "totalZombiesKilled", mZombiesKilled );
        PlayerPrefs.SetInt( "totalBossesKilled", mBossesKilled );
        PlayerPrefs.SetInt( "totalSniperShotsUsed", mSniperShotsUsed );
        PlayerPrefs.SetInt( "totalGrenadesUsed", mGrenadesUsed );
        PlayerPrefs.SetInt( "totalBodyguardsUsed", mBodyguardsUsed );


        // Forces the write now rather than waiting for the application to quit.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Reads the keys SavePref wrote and appends their values to the caller's lists and
    /// dictionaries. PlayerPrefs.GetInt gives 0 for a missing key, so on a first run the gate,
    /// lives, credits and totals all start at 0.
    /// </summary>
    private static void LoadPref( ref BetterList<string> packages, ref Dictionary<string, BetterList<int>> levels, ref Dictionary<string, BetterList<int>> scoreList, ref Dictionary<string, BetterList<int>> starList, ref Dictionary<string, int> highestGateList, ref BetterList<string> itemIdList, ref BetterList<int> itemQtyList, ref BetterList<string> itemLimitTags, ref BetterList<int> itemLimitQty, ref BetterList<string> otdIdList, ref BetterList<bool> otdClaimedList )
    {
        string[] savedPackages = PlayerPrefsX.GetStringArray( "savedPackages" );
        for ( int p = 0; p < savedPackages.Length; p++ )
        {
            packages.Add( savedPackages[p] );
        }

        // With no saved package list, falls back to MasterDK, whose keys have no prefix.
        if ( packages.size == 0 )
        {
            packages.Add( "MasterDK" );
        }

        foreach ( string package in packages )
        {
            int[] savedLevels = PlayerPrefsX.GetIntArray( package == "MasterDK" ? "levelIDs" : package + "_levelIDs" );
            int[] savedScores = PlayerPrefsX.GetIntArray( package == "MasterDK" ? "levelScores" : package + "_levelScores" );
            int[] savedStars = PlayerPrefsX.GetIntArray( package == "MasterDK" ? "levelStars" : package + "_levelStars" );
            int savedHighestGate = PlayerPrefs.GetInt( package == "MasterDK" ? "highestGate" : package + "_highestGate" );

            levels.Add( package, new BetterList<int>() );
            scoreList.Add( package, new BetterList<int>() );
            starList.Add( package, new BetterList<int>() );

            // Bounded by the score count, with savedLevels read at the same index, so level
            // numbers and scores are paired by position.
            for ( int i = 0; i < savedScores.Length; i++ )
            {
                levels[package].Add( savedLevels[i] );
                scoreList[package].Add( savedScores[i] );
            }

            for ( int i = 0; i < savedStars.Length; i++ )
            {
                starList[package].Add( savedStars[i] );
            }

            // One gate per package, keyed by the same name as the level lists.
            highestGateList.Add( package, savedHighestGate );
        }



        string[] savedItemIDs = PlayerPrefsX.GetStringArray( "itemIDs" );
        int[] savedItemQtys = PlayerPrefsX.GetIntArray( "itemQtys" );

        string[] savedLimitTags = PlayerPrefsX.GetStringArray( "itemLimitTags" );
        int[] savedLimitQty = PlayerPrefsX.GetIntArray( "itemLimitQty" );

        string[] savedOtdIDs = PlayerPrefsX.GetStringArray( "otdIDs" );
        bool[] savedOtdClaimed = PlayerPrefsX.GetBoolArray( "otdClaimed" );

        // Each quantity is taken at the same position as its ID.
        for ( int i = 0; i < savedItemIDs.Length; i++ )
        {
            itemIdList.Add( savedItemIDs[i] );
            itemQtyList.Add( savedItemQtys[i] );
        }

        for ( int i = 0; i < savedLimitTags.Length; i++ )
        {
            itemLimitTags.Add( savedLimitTags[i] );
            itemLimitQty.Add( savedLimitQty[i] );
        }

        for ( int i = 0; i < savedOtdIDs.Length; i++ )
        {
            otdIdList.Add( savedOtdIDs[i] );
            otdClaimedList.Add( savedOtdClaimed[i] );
        }


        Credits = PlayerPrefs.GetInt( "credits" );
        // Assigned to the field, bypassing the Lives setter's clamp, timer and Save.
        mLives = PlayerPrefs.GetInt( "playerLives" );
        CapacityUpgrades = PlayerPrefs.GetInt( "capacityUpgrades" );

        mZombiesKilled = PlayerPrefs.GetInt( "totalZombiesKilled" );
        mBossesKilled = PlayerPrefs.GetInt( "totalBossesKilled" );
        mSniperShotsUsed = PlayerPrefs.GetInt( "totalSniperShotsUsed" );
        mGrenadesUsed = PlayerPrefs.GetInt( "totalGrenadesUsed" );
        mBodyguardsUsed = PlayerPrefs.GetInt( "totalBodyguardsUsed" );
    }

    /// <summary>
    /// These flags go straight to PlayerPrefs with no Save, flush or change event.
    /// </summary>
    public static int SoundMuted
    {
        get { return PlayerPrefs.GetInt( "soundMuted" ); }
        set { PlayerPrefs.SetInt( "soundMuted", value ); }
    }

    public static int MusicMuted
    {
        get { return PlayerPrefs.GetInt( "musicMuted" ); }
        set { PlayerPrefs.SetInt( "musicMuted", value ); }
    }

    public static int CurrentMap
    {
        get
        {
            // Values below 1, including the 0 of a missing key, are replaced by 1 and stored.
            if ( PlayerPrefs.GetInt( "currentMap" ) < 1 )
            {
                PlayerPrefs.SetInt( "currentMap", 1 );
            }
            return PlayerPrefs.GetInt( "currentMap" );
        }

        set { PlayerPrefs.SetInt( "currentMap", value ); }
    }

    #endregion

    #region Web Save/Load

    /// <summary>
    /// Sends each locally stored best result to the logging service as a won play, in package
    /// order, then asks GetProgress to pull the server's data back once the log data has been sent.
    /// </summary>
    public static void SendLocalProgress( PuzzlePackage package )
    {
        foreach ( PuzzleData pd in package.PuzzleDataList )
        {
            int score = GetScore( pd );
            int stars = GetStars( pd );

            if ( score == 0 )
            {
                // Stops at the first level with no score, so later levels are not sent even if
                // they have scores.
                break;
            }

            SingletonMonoBehaviour<LoggingManager>.Instance.StartPlay( pd );
            SingletonMonoBehaviour<LoggingManager>.Instance.EndPlay( score, stars, UpdateProgressData.PlayOutcome.Won, 0, 0 );
        }

        SingletonMonoBehaviour<LoggingManager>.Instance.SendLogData( delegate ( bool success )
        {
            if ( success )
            {
                GetProgress();
            }
        } );

    }

    /// <summary>
    /// Requests progress entries and merges completed ones through SaveScore and SaveStars, which
    /// keep the better of server and local values and save each time.
    /// </summary>
    public static void GetProgress()
    {
        SingletonMonoBehaviour<WebServiceManager>.Instance.SendRequest( "Progress", "GetProgress", new GetProgressData(), delegate ( bool success, WebServiceResponse data )
        {
            if ( success )
            {
                WebServiceResponse jsonArr = data["response"]["content"];
                foreach ( WebServiceResponse entry in jsonArr )
                {
                    if ( entry["has_completed"].BoolValue )
                    {
                        string packageName = entry["package"].StringValue;

                        PuzzlePackage pack;
                        // An empty or master package name means the MasterDK package.
                        if ( string.IsNullOrEmpty( packageName ) || packageName == "master" )
                        {
                            pack = PuzzlePackageManager.GetPackageByName( "MasterDK" );
                        }
                        else
                        {
                            pack = PuzzlePackageManager.GetPackageByName( packageName );
                        }

                        // Levels the local package does not define are skipped.
                        if ( pack.GetLevelData( entry["level"].IntValue ) != null )
                        {
                            SaveScore( pack.GetLevelData( entry["level"].IntValue ), entry["high_score"].IntValue );
                            SaveStars( pack.GetLevelData( entry["level"].IntValue ), entry["high_stars"].IntValue );
                        }
                    }
                }
            }
        } );
    }
    #endregion

    /// <summary>
    /// Counts a three-star win when the score reaches starGoals[2], e.g. goals 100, 200, 300 and
    /// score 300 counts. Counting stops after WIN_COUNT_FOR_REVIEW because higher counts change
    /// nothing for ShouldAskForReview.
    /// </summary>
    public static void CheckAndCountVictory( int score, int[] starGoals )
    {
        if ( score >= starGoals[2] )
        {
            int numWins = PlayerPrefs.GetInt( THREE_STAR_WIN_COUNT + GameInfo.Version ) + 1;
            if ( numWins <= WIN_COUNT_FOR_REVIEW )
            {
                if ( Debug.isDebugBuild ) Debug.Log( THREE_STAR_WIN_COUNT + ": " + numWins );
                PlayerPrefs.SetInt( THREE_STAR_WIN_COUNT + GameInfo.Version, numWins );
                PlayerPrefs.Save();
            }
        }
    }

    public static void CheckAndAskForReview()
    {
        if ( ShouldAskForReview() )
        {
            AskForReview();
        }
    }

    public static bool ShouldAskForReview()
    {
        //don't ask for review on same version and if 3-star wins < 10 times for this version
        return ( PlayerPrefs.GetString( LAST_REVIEWED_VERSION ) != GameInfo.Version && PlayerPrefs.GetInt( THREE_STAR_WIN_COUNT + GameInfo.Version ) >= WIN_COUNT_FOR_REVIEW );
    }

    /// <summary>
    /// Shows the Android rating prompt, then stores the current version so ShouldAskForReview stays
    /// false until GameInfo.Version changes.
    /// </summary>
    public static void AskForReview()
    {
        EtceteraAndroid.askForReviewNow( "Review Dragon Kingdoms", "How do you like the game so far? Please give us a review!", false );

        //updatePlayerPref for last reviewed version.
        if ( Debug.isDebugBuild ) Debug.Log( LAST_REVIEWED_VERSION + ": " + GameInfo.Version );
        PlayerPrefs.SetString( LAST_REVIEWED_VERSION, GameInfo.Version );
        PlayerPrefs.Save();
    }

    /// <summary>
    /// True while less than a day has passed since the last gift to this user, e.g. a gift at 10:00
    /// yesterday makes this false after 10:00 today. The stored time is read from PlayerPrefs once,
    /// then served from lastGiftedDict.
    /// </summary>
    public static bool HasGifted( FacebookUser user )
    {
        if ( !lastGiftedDict.ContainsKey( user.Id ) )
        {
            if ( !PlayerPrefs.HasKey( LEADERBOARD_GIFT_PREFIX + user.Id ) )
            {
                return false;
            }
            else
            {
                // DateTime.Parse reads the DateTime.ToString text that SendGift stored, using the
                // current culture for both.
                lastGiftedDict.Add( user.Id, DateTime.Parse( PlayerPrefs.GetString( LEADERBOARD_GIFT_PREFIX + user.Id ) ) );
            }
        }
        return lastGiftedDict[user.Id].AddDays( 1f ) > DateTime.Now;
    }

    /// <summary>
    /// Sends a life request to one friend through FacebookManager and stores the current time under
    /// that friend's gift key, which HasGifted reads.
    /// </summary>
    public static void SendGift( FacebookUser user )
    {
        SingletonMonoBehaviour<FacebookManager>.Instance.SendAppRequest( SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser.Name + " sent you a life!", new FacebookUser[] { user }, "RECEIVED_LIFE", "Your friend helped you!" );
        PlayerPrefs.SetString( LEADERBOARD_GIFT_PREFIX + user.Id, DateTime.Now.ToString() );
    }
}
