/*
 * Runs the rules of one match-three puzzle level: it sets up objectives and the move or time limit
 * from the level card, scores each cleared group of gems, and decides win or loss at the end of
 * each turn. Board code reports events through GemClear, the per-obstacle clear methods, TurnTaken
 * and EndOfTurn, and these update objective progress, the score and the HUD. A Countdown coroutine
 * drives timed levels, while TriggerNPCBattle sequences the enemy phase by waiting for board
 * animations between steps. Shared flags such as actionLock, victory and the pause counter gate
 * input, the timer and the results flow. The level's end goes through PassLevel or FailLevel,
 * which save progress and open the results panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectiveController : MonoBehaviour {

	/// <summary>
	/// Base points for any cleared gem; special tiles override it in GemClear's switch.
	/// </summary>
	public	const   int                 SCORE_NORMAL                =   50 ;
	public	const   int                 SCORE_BONUS_VIP             =   300 ;
	public	const   int                 SCORE_BONUS_M4              =   50 ;
	public	const   int                 SCORE_BONUS_PLATINUM        =   50 ;
	public	const   int                 SCORE_BONUS_M5              =   50 ;
	/// <summary>
	/// Points for clearing a Crucible special tile, against 50 for an ordinary gem.
	/// </summary>
	public	const   int                 SCORE_BONUS_ZOMBIE          =   1000 ;
    public	const   int                 SCORE_ZOMBIE_KILL           =   50;
	/// <summary>
	/// The three boss kill values are added once per boss slot per GemClear call, through the
	/// bossMap check.
	/// </summary>
	public	const   int                 SCORE_BOSS_KILL_TANK        =   1000;
	public	const   int                 SCORE_BOSS_KILL_ICY         =   1000;
	public	const   int                 SCORE_BOSS_KILL_DRAKE       =   1000;
	
	public	const   int                 ARMOR_NEEDED                =   3 ;

    /// <summary>
    /// On the master path, levels below this number get no loot or coin reward in PassLevel.
    /// </summary>
    private const int MIN_LOOT_AVAIL_LEVEL = 19;
	/// <summary>
	/// When fewer seconds than this remain, SetTimerLimit pulses the label and plays a tick sound.
	/// </summary>
	private const int TIMER_COUNTDOWN_THRESHOLD = 10 ;
	/// <summary>
	/// When fewer moves than this remain, SetTurnLimit pulses the label; EndOfTurn also pulses at
	/// or below it.
	/// </summary>
	private const int TURN_COUNTDOWN_THRESHOLD = 5 ;

	public 	Objective 		objectiveCell ;
	public	Objective		objectiveCell2			;
	public	Objective		objectiveCell3			;
	/// <summary>
	/// Indexed in parallel with the card's objectives array, so objectiveCells[i] shows
	/// objectives[i]; it needs at least as many entries as the card has objectives.
	/// </summary>
	public	Objective[]		objectiveCells			;
	
	public	UILabel			limitTitle			    ;
	public	UILabel			limitLabel			    ;
	public	UILabel			scoreLabel			    ;
	public	UILabel			levelTitle				;
	public	CrisisPanel		crisisPanel				;
	public	PreResultsPanel	preResultsPanel			;
	public	GameObject		resultsPanel			;
	public	GameObject		failBanner			    ;
	public	GameObject		optionsPanel			;
	public	GameObject		noMovesPopup			;
	public	GameObject		helpPanel			    ;
	public	GameObject		powerupPanel			;
	public	ZombieMadness	zombieMadness			;
	public	ComboWords		comboWords			    ;
	
	public UISprite progressBar ;
	public	GameObject	star1_anchor	;
	public	GameObject	star2_anchor	;
	public	GameObject	star3_anchor	;
	public	SpriteAnimator	starShine1	;
	public	SpriteAnimator	starShine2	;
	public	SpriteAnimator	starShine3	;
	
	public	GameObject	blackoutOverlay			;
	public	GameObject	topBlackoutOverlay		;
	public	GameObject	bottomBlackoutOverlay	;
	public	GameObject	tutorialGuy				;
	public	Animator	tutorialAvatar			;
	public	UILabel		speechLabel				;
	public	UISprite	speechBubble			;
	public	GameObject	storyOverlay			;
	public	GameObject	hammerTutorial			;
	public	GameObject	grenadeTutorial			;
	public	GameObject	protectorTutorial		;
	
	public 	MapMenu 		mapMenu		  ;
	
	public	LootPanel		lootPanel			;
	
	public	GameObject	powerUpBuy1	        ;
	public	GameObject	powerUpBuy2	        ;
	public	GameObject	powerUpBuy3	        ;
	
	public	GameObject	powerUpOwned1          ;
	public	GameObject	powerUpOwned2          ;
	public	GameObject	powerUpOwned3          ;
	
	public	UILabel 	powerUpQty1	       ;
	public	UILabel 	powerUpQty2	       ;
	public	UILabel 	powerUpQty3	       ;
	
	public	GameObject	powerUpObject1          ;
	public	GameObject	powerUpObject2          ;
	public	GameObject	powerUpObject3          ;
	
	public	GameObject	powerUpContainer1		    ;
	public	GameObject	powerUpContainer2		    ;
	public	GameObject	powerUpContainer3		    ;
	
	public	GameObject	hammerTutorialText	    ;
	public	GameObject	bodyguardTutorialText	;
	
	/// <summary>
	/// Chooses what PassLevel grants on a three-star clear: DefaultReward rolls random coins,
	/// CoinReward gives a fixed coin amount, and the other values give that powerup.
	/// </summary>
	public enum LevelRewardType
	{
		DefaultReward = 0,
		CoinReward = 1,
		HammerReward = 2,
		GrenadeReward = 3,
		BodyguardReward = 4,
	}
		
	
	/// <summary>
	/// Rises by one for every three gems cleared in a turn (see GemClear); it sets the combo
	/// announcement and the score popup scale, and EndOfTurn resets it to 1.
	/// </summary>
	private int cascadeTier = 1;
	/// <summary>
	/// Starts at 1, and its property setter only ever stores 1, so gem scores are multiplied by
	/// one.
	/// </summary>
	private int cascadeMultiplier = 1;
	/// <summary>
	/// Counts turns outside the bonus madness; it is passed to grenade tile creation and to
	/// DismissGuy.
	/// </summary>
	private int globalTurn = 1;
	/// <summary>
	/// Holds the tutorial deal string granted during this session, so CheckTutorialStep still
	/// guides the player through a freebie that was just claimed.
	/// </summary>
	public string currentFreebie = string.Empty ;
	
	private PuzzleCard	mPuzzleCard ; 
	
	/// <summary>
	/// Tracks the remaining moves or seconds plus the cycle count that paces horde spawns.
	/// </summary>
	public class PuzzleProgress
	{
		public int cycles ;
		public int maxLimit ;
		/// <summary>
		/// Stays -1 until SetActivePuzzle assigns it through the Limit property.
		/// </summary>
		public int limit = -1 ;

		public int Limit
		{
			get { return limit ; }
			// Caps new values at maxLimit when maxLimit is positive, otherwise stores them as
			// given; e.g. with maxLimit 60, adding 5 to 58 yields 60, and on turn levels maxLimit
			// is 0 so nothing is capped.
			set { limit = Mathf.Min ( value, maxLimit > 0 ? maxLimit : value ) ;}  
		}
	}
	
	private	PuzzleProgress	puzzleProgress = new PuzzleProgress () ;
	
	/// <summary>
	/// Counts outstanding pause requests and starts at 1, so the level reads as paused until
	/// something sets Paused to false.
	/// </summary>
	private int		pauseCount = 1;
	
	private int		score				;
	private	int		turnsLeft			;
	/// <summary>
	/// Seconds shown on the timer label; SetTimerLimit never lets it exceed objectiveLimit.
	/// </summary>
	private	int		timer				;
	/// <summary>
	/// The level's starting time limit, set only when SetTimerLimit is called with isObjectiveLimit
	/// true.
	/// </summary>
	private	int		objectiveLimit		;
			
	/// <summary>
	/// Set by ProcessActivePuzzle once every objective is met; it freezes the timer and routes
	/// EndOfTurn to the madness or to PassLevel.
	/// </summary>
	private	bool		victory				;
	private	bool		bonusCascadeStarted			;
	private	bool		bonusCascadeFinished		;
	/// <summary>
	/// Accumulates the moves or seconds left when the puzzle completes, and is handed to
	/// ZombieMadness.
	/// </summary>
	private int 		extraMoves					;
	/// <summary>
	/// Ensures a life is deducted at most once per level, on the first processed turn.
	/// </summary>
	private bool 		lifePaid					;
	/// <summary>
	/// Gems cleared in the current turn across cascades; cascadeTier is derived from it.
	/// </summary>
	private	int			cascadeGemCount		; 
	
	/// <summary>
	/// One flag per star, so each star's sheen and sound fire only once in UpdateProgressBar.
	/// </summary>
	private	bool[] star_reached;
	
	private	bool	hasTurnLimit		;
	private	bool	hasTimerLimit		;
	/// <summary>
	/// True while a time bonus animation is in flight, so the out-of-time check waits for the added
	/// seconds.
	/// </summary>
	private	bool	receivingTimeBonus	;
	/// <summary>
	/// While true, clears, turn ends, the timer and menu toggles are ignored; results and continue
	/// popups set it, and PlayOn or ClearFireAndPlayOn release it.
	/// </summary>
	private	bool	actionLock			;
	/// <summary>
	/// True during the enemy phase in TriggerNPCBattle and exposed through WaitForNPC.
	/// </summary>
	private	bool	waitForNPC			;
	
	/// <summary>
	/// Marks that something was cleared this turn; EndOfTurn only evaluates the turn when this,
	/// MadnessEnded or specialSwap is set.
	/// </summary>
	private	bool	gemsClearedThisTurn			;
	private	bool	bloodClearedThisTurn		;
	private	int		armorCollected			; 
	
	private	bool	specialSwap			;
	
	/// <summary>
	/// Reusable floating labels for limit changes such as +1; IndicateMovesChange grows it as
	/// needed.
	/// </summary>
	private BetterList<UILabel> movesIndicatorPool = new BetterList<UILabel>();
	
	/// <summary>
	/// Starts at -1 so the first continue popup sees a cost multiplier of 1 (see
	/// ContinueCostMultiplier).
	/// </summary>
	private int			continueCount		= -1		;
	private	bool	hammerUsed	;
	private	bool	bodyguardUsed	;
	
	/// <summary>
	/// Static handle to the active controller, set in Start and read through Main.
	/// </summary>
	private	static ObjectiveController	main			= null ;

    /// <summary>
    /// Set true by any time bonus in GemClear; while false, the last slot of a cleared group on a
    /// timed level grants one extra second.
    /// </summary>
    public bool awardedTimeBonus = false;
    /// <summary>
    /// Makes LateUpdate's tutorial freebie handling run only on the first LateUpdate.
    /// </summary>
    private bool lateUpdated = false;
	
	void Start 	()	
	
		{
			// Registers this instance as the static Main used by board and UI code.
			main		  = this	;
				
			star_reached    = new bool[3]   ;
			star_reached[0] = false ;
			star_reached[1] = false ;
			star_reached[2] = false ;
		}

	void OnEnable()
	{
		// Refreshes the powerup buttons whenever saved data changes; OnDisable removes the handler
		// so a disabled controller is not called.
		SaveData.OnSaveDataChanged += UpdatePowerupInventory;
	}

	void OnDisable()
	{
		SaveData.OnSaveDataChanged -= UpdatePowerupInventory;
	}
	
	void Update	()
	
		{
			// Redraws the star progress bar every frame and decays the stagger delay for
			// limit-change labels toward zero.
			UpdateProgressBar() ;
			movesIndicatorDelay = Mathf.Max(movesIndicatorDelay - Time.deltaTime, 0f);
			
			// Escape toggles the options menu only when no overlay popup is open.
			if ( Input.GetKeyDown ( KeyCode.Escape ) && OverlayPopup.NoActivePopups ) {
				ToggleOptions () ;
				return ;
			}
		} 
	
	void LateUpdate	()
	{
		// On the first LateUpdate of a hammer tutorial level, shows the hammer guide and, if the
		// tutorial deal is unclaimed, awards coins equal to the hammer's price and claims the
		// deal; if the deal was already claimed, it unblocks the tiles and ends the special
		// tutorial.
		if(TutorialInfo.Main != null && TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.HammerTutorial && !lateUpdated)
		{
			NGUITools.SetActive(hammerTutorial, true);
			if(!SaveData.CheckDealHistory(TutorialInfo.Main.FreebieString))
			{
				SingletonMonoBehaviour<CurrencyManager>.Instance.AwardCoins(SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.CostForHammerPowerup));
				SaveData.ClaimDeal(TutorialInfo.Main.FreebieString);
				currentFreebie = TutorialInfo.Main.FreebieString;
			}
			else
			{
				BoardOverlayer.Main.UnblackoutTiles();
				TutorialInfo.Main.specialTutorial = TutorialInfo.SpecialTutorial.None;
				currentFreebie = string.Empty;
			}
		}
		else if(TutorialInfo.Main != null && TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.GrenadeTutorial && !lateUpdated)
		{
			NGUITools.SetActive(grenadeTutorial, true);
			if(!SaveData.CheckDealHistory(TutorialInfo.Main.FreebieString))
			{
				SingletonMonoBehaviour<CurrencyManager>.Instance.AwardCoins(SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.CostForGrenadePowerup));
				SaveData.ClaimDeal(TutorialInfo.Main.FreebieString);
				currentFreebie = TutorialInfo.Main.FreebieString;
			}
			else
			{
				BoardOverlayer.Main.UnblackoutTiles();
				TutorialInfo.Main.specialTutorial = TutorialInfo.SpecialTutorial.None;
				currentFreebie = string.Empty;
			}	
		}
		// Same handling for the protector tutorial, awarding the bodyguard powerup's price.
		if(TutorialInfo.Main != null && TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.ProtectorTutorial && !lateUpdated)
		{
			NGUITools.SetActive(protectorTutorial, true);
			if(!SaveData.CheckDealHistory(TutorialInfo.Main.FreebieString))
			{
				SingletonMonoBehaviour<CurrencyManager>.Instance.AwardCoins(SingletonMonoBehaviour<GameParameters>.Instance.GetIntValue(GameParameters.Key.CostForBodyguardPowerup));
				SaveData.ClaimDeal(TutorialInfo.Main.FreebieString);
				currentFreebie = TutorialInfo.Main.FreebieString;
			}
			else
			{
				BoardOverlayer.Main.UnblackoutTiles();
				TutorialInfo.Main.specialTutorial = TutorialInfo.SpecialTutorial.None;
				currentFreebie = string.Empty;
			}
		}
		
		lateUpdated = true;
	}
	
	/// <summary>
	/// The controller registered in Start; null before any instance has started.
	/// </summary>
	public	static ObjectiveController	Main    { get { return main  ; } }
	
	/// <summary>
	/// Paused is a counter, so two Paused = true requests need two Paused = false to resume;
	/// decrements stop at zero.
	/// </summary>
	public	bool			Paused						{ get { return pauseCount > 0 ; }
															set { if ( value ) pauseCount++ ; else pauseCount = Mathf.Max ( pauseCount-1, 0 ) ;}}
	
	/// <summary>
	/// Sets up the HUD and board for the current card: positions the stars, loads objectives and
	/// limits, starts the tutorial and timer coroutines, applies pre-level powerups, and sets
	/// title, music and background.
	/// </summary>
	public	void		LoadLevel		()

		{
			mPuzzleCard  = Puzzle.Main.Card ;
			
			// Places the first two star markers as a fraction of the three-star score, the bar's
			// full width; e.g. goals 1000, 2000 and 4000 give offsets 0.25 and 0.5.
			if ( mPuzzleCard.starGoals.Length >= 3 ) {
				UIAnchor anchor1 = star1_anchor.GetComponent<UIAnchor>() ;
				UIAnchor anchor2 = star2_anchor.GetComponent<UIAnchor>() ;
				
				anchor1.relativeOffset = new Vector2 ( (float)mPuzzleCard.starGoals[0] / (float)mPuzzleCard.starGoals[2], 0f )  ;
				anchor2.relativeOffset = new Vector2 ( (float)mPuzzleCard.starGoals[1] / (float)mPuzzleCard.starGoals[2], 0f )  ;
			}
			
			LoadPuzzle () ;
			
			// The tutorial step is checked after the end of the first frame, once the board has
			// been built.
			StartCoroutine(FirstFrameTutorialStep());
			
			// Countdown runs for the controller's lifetime but only ticks on timed levels.
			StartCoroutine ( Countdown () ) ;
			
			// Each pre-level powerup flag is cleared as it is consumed, so it applies to one level
			// only: 3 Gold, 2 Platinum or 1 Super tile are added.
			if ( SingletonMonoBehaviour<SceneManager>.Instance.PowerUp1 ) {
				SingletonMonoBehaviour<SceneManager>.Instance.PowerUp1 = false ;
				M3Board.Main.CreateSpecialTiles ( M3Slot.SpecialSlotType.Gold, 3, false, 1 ) ;
			}
			
			if ( SingletonMonoBehaviour<SceneManager>.Instance.PowerUp2 ) {
				SingletonMonoBehaviour<SceneManager>.Instance.PowerUp2 = false ;
				M3Board.Main.CreateSpecialTiles ( M3Slot.SpecialSlotType.Platinum, 2, false, 1 ) ;
			}
			
			if ( SingletonMonoBehaviour<SceneManager>.Instance.PowerUp3 ) {
				SingletonMonoBehaviour<SceneManager>.Instance.PowerUp3 = false ;
				M3Board.Main.CreateSpecialTiles ( M3Slot.SpecialSlotType.Super, 1, false, 1) ;
			}
			
			levelTitle.text = "LEVEL " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString();
									
			UpdatePowerupInventory () ;
				
			AudioController.Main.PlayMusic ( "puzzle_music", true ) ;

			// The background texture is loaded from Resources under Background/ plus the card's
			// art name.
			UITexture background = GameObject.Find("Background Display").GetComponent<UITexture>();
			background.mainTexture = Resources.Load<Texture2D>("Background/" + mPuzzleCard.levelBackgroundArtName);
		}

	private IEnumerator FirstFrameTutorialStep()
	{
		yield return new WaitForEndOfFrame();
		CheckTutorialStep();
	}
			
	/// <summary>
	/// Sets the board's spawn rates from the card before the objectives are built; the card gives
	/// chances as percentages, so 25 becomes 0.25.
	/// </summary>
	private void	LoadPuzzle	()

		{ 
			if ( mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Boss] ) AudioController.Main.PlaySound ( "boss_angry", false ) ;
			
			if ( mPuzzleCard.ZombieHorde ) HordeLayer.Main.SpawnHordeWave () ;
			
			if ( mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Ingredient] ) {
				M3Board.Main.ingredientSpawnMod.IngredientSpawnChance = mPuzzleCard.IngredientSpawnChance / 100f ;
				M3Board.Main.ingredientSpawnMod.IngredientCap = mPuzzleCard.IngredientCap ;
			} else {
				M3Board.Main.ingredientSpawnMod.IngredientSpawnChance = 0f ;
				M3Board.Main.ingredientSpawnMod.IngredientCap = 0 ;
			}
			
			if ( mPuzzleCard.Objective_TimeLimit > 0 ) {
				M3Board.Main.ingredientSpawnMod.TimeBonusChance = mPuzzleCard.TimedBonusChance / 100f ;
				M3Board.Main.ingredientSpawnMod.TimeBonusCap = mPuzzleCard.TimedBonusCap ;
			} else {
				M3Board.Main.ingredientSpawnMod.TimeBonusChance = 0f ;
				M3Board.Main.ingredientSpawnMod.TimeBonusCap = 0 ;
			}
			
			if ( mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Cache] ) {
				M3Board.Main.ingredientSpawnMod.CacheSpawnChance = mPuzzleCard.CacheSpawnChance / 100f ;
				M3Board.Main.ingredientSpawnMod.CacheCap = mPuzzleCard.CacheCap ;
			} else {
				M3Board.Main.ingredientSpawnMod.CacheSpawnChance = 0f ;
				M3Board.Main.ingredientSpawnMod.CacheCap = 0 ;
			}
			
			SetActivePuzzle ( mPuzzleCard ) ;
		}
		
	/// <summary>
	/// Shows the objective cell at index, clears it, and binds it to the objective.
	/// </summary>
	private	void	CreateObjective	( int index, PuzzleObjective objective )
	
		{
			NGUITools.SetActive ( objectiveCells [index].gameObject, true ) ;
			objectiveCells [index].Reset () ;
			objectiveCells [index].LoadModel ( objective ) ;
		}
		
	private	int		GetObjectiveTimerLimit	()	
	
		{
			return objectiveLimit ;
		}
		
	/// <summary>
	/// With isObjectiveLimit false, the shown time is still capped at the level's starting limit,
	/// e.g. a limit of 70 on a 60-second level shows 60.
	/// </summary>
	private	void	SetTimerLimit	( int limit, bool isObjectiveLimit = false )
	
		{	
			if ( isObjectiveLimit ) {
				objectiveLimit = limit ;
			}
			
			timer = Mathf.Min ( limit, objectiveLimit ) ;
			
			hasTurnLimit    = false	;
			hasTimerLimit	= true	;
			
			limitTitle.text = "TIME:" ;
			limitLabel.text = timer.ToString () ;
			
			// Below ten seconds the label pulses; a tick sound plays while time remains, and an
			// end sound plays at zero.
			if ( timer < TIMER_COUNTDOWN_THRESHOLD ) {
				TweenPulse.Begin ( limitLabel.gameObject, 0.2f, 2f ) ;
				if ( timer > 0 ) 
					AudioController.Main.PlaySound ( "timer", false ) ;
				else
					AudioController.Main.PlaySound ( "timer_end", false ) ;
			}
		}
	
	private	void	SetTurnLimit	( int limit )
		
		{
			turnsLeft			= limit ;
			
			hasTurnLimit		= true	;
			hasTimerLimit		= false	;
			
			limitTitle.text = "MOVES:" ;
			limitLabel.text = turnsLeft.ToString () ;
			
			if ( turnsLeft < TURN_COUNTDOWN_THRESHOLD )
				TweenPulse.Begin ( limitLabel.gameObject, 0.2f, 2f ) ;				
		}
	
	/// <summary>
	/// True while moves or seconds remain, and always true on levels with no limit.
	/// </summary>
	public	bool	HasTimeOrTurns	()

		{
			if ( hasTurnLimit )
				return turnsLeft > 0 ;
			else if ( hasTimerLimit )
				return timer > 0 ;
			else
				return true ;
		}

	/// <summary>
	/// Used for Survive levels and cards without a limit; it leaves the limit label empty, which
	/// PulseMovesLeft then cannot parse.
	/// </summary>
	private void SetBlankLimit()
	{
		hasTurnLimit = false ;
		hasTimerLimit = false ;
		
		limitTitle.text = string.Empty ;
		limitLabel.text = string.Empty ;
	}
	
	/// <summary>
	/// Scores one cleared group of slots and advances objectives; ignored while actionLock is set.
	/// Gem, kill and brick counters on the HUD advance only when their flying indicator lands,
	/// while objective progress changes at once, so the display can lag behind the win check.
	/// </summary>
	public	void	GemClear	( M3Slot []		slots )
	
		{ 
			if ( actionLock ) return ;
			
			int groupScore	= 0 ;
			
			Dictionary<M3Slot, int> bossMap = new Dictionary<M3Slot, int>();
			BetterList<M3Slot> zombieList = new BetterList<M3Slot>();

			for ( int j = 0; j < slots.Length; j++ ) {
				
				M3Slot slot = slots[j];
				
                // Tier rises when the gem count passes three times the current tier: gems 1-3 give
                // tier 1, 4-6 tier 2 and 7-9 tier 3, so tier equals the count divided by three,
                // rounded up.
                cascadeGemCount ++ ;
				
				if ( cascadeGemCount / 3f > cascadeTier ) cascadeTier++ ;
				
				int score = SCORE_NORMAL ;
				string source = "Normal" ;
				
				if ( slot.Type == M3Slot.SlotType.Special ) {
					switch ( slot.SpecialType ) {
						case ( M3Slot.SpecialSlotType.Gold ) :
							score = SCORE_NORMAL ;
							source = "M4 Line" ;
							break ;
							
						case ( M3Slot.SpecialSlotType.VIP ) :
							score = SCORE_BONUS_VIP ;
							source = "VIP" ;
							break ;
							
						case ( M3Slot.SpecialSlotType.Super ) :
							score = SCORE_NORMAL ;
							source = "M5 Grenade" ;
							break ;
							
						case ( M3Slot.SpecialSlotType.Ghost ) :
							score = SCORE_NORMAL ;
							source = "T5 Pulse" ;
							break ;
							
						case ( M3Slot.SpecialSlotType.Crucible ) :
							score = SCORE_BONUS_ZOMBIE ;
							source = "Bonus Zombie" ;
							break ;
					} // end of switch
				}
				
				// The multiplier only ever holds 1, so the score is unchanged here.
				score *= cascadeMultiplier ;
				
				ScorePoints ( score, source ) ;
				
				groupScore += score ;
				
				for ( int i = 0; i < mPuzzleCard.objectives.Length; i++ ) {
					
					PuzzleObjective objective = mPuzzleCard.objectives[i] ;
					Objective cell = objectiveCells[i] ;
					
					//  Check for GEM Objectives
					if ( objective.type == PuzzleObjective.Type.Gem ) {
						
						// The objective advances immediately, while its cell counts up in the
						// indicator's callback and stops at the goal.
						if ( slot.Coloured && slot.BasicType == objective.gemType ) {
														
							objective.progress ++ ;
							
							if ( cell.Score < objective.goal )
							{
								BoardIndicatorLayer.Main.DisplayGemObjective( slot, delegate() { 
									cell.Score++;
								});
							}
							
						}
						
					//  Check for CLEAR Objective
					} else if ( objective.type == PuzzleObjective.Type.Clear ) {
												
						switch ( objective.clearType ) {
							
							case ( PuzzleObjective.ClearType.Brick ) :
								
								if ( slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Debris ) {
									if ( cell.Score < objective.goal )
									{
										// Brick progress is recorded by BrickClear only after the
										// indicator animation finishes.
										BoardIndicatorLayer.Main.DisplayGemObjective( slot, delegate() { 
											BrickClear () ;
										});
									}
								}
								break ;
								
							case ( PuzzleObjective.ClearType.Vault ) :
								
								if ( slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Vault ) {
									if ( cell.Score < objective.goal )
										VaultClear () ;
								}
								break ;
							
							case ( PuzzleObjective.ClearType.Fire ) :
								
								if ( slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Fire ) {
									// Fire objectives with clearAll are judged by the fire tiles
									// left on the board in ProcessActivePuzzle, so single clears
									// are not counted for them.
									if ( !objective.clearAll && cell.Score < objective.goal) FireClear () ;
								}
								break ;
						}

					} else if ( objective.type == PuzzleObjective.Type.Ingredient ) {
						
						if ( slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.Ingredient ) {
							objective.progress++ ;
							// Lowers the ingredient spawn cap while it exceeds the ingredients
							// still needed; e.g. goal 5 and progress 3 leave 2 needed, so a cap of
							// 4 drops to 3.
							if ( M3Board.Main.ingredientSpawnMod.IngredientCap > objective.goal - objective.progress ) M3Board.Main.ingredientSpawnMod.IngredientCap-- ;
						}
					
					} 
					
					//  Check for Kill objective
					
					if ( slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Zombie ) {
						
						// This check runs once per objective, so a kill is credited only on a Kill
						// objective; zombieList keeps the lifetime zombie tally to one per slot.
						if ( objective.type == PuzzleObjective.Type.Kill ) ScoreKill ( PuzzleObjective.Type.Kill ) ;
						
						if ( ! zombieList.Contains (slot) ) { 
						    SaveData.TotalZombiesKilled++;
						    zombieList.Add (slot);
						}
					
					} else if ( slot.IsBoss ) {
						
						if ( objective.type == PuzzleObjective.Type.Boss ) ScoreKill ( PuzzleObjective.Type.Boss ) ;
						
						// bossMap counts each boss slot once per call, however many objectives are
						// checked, and keeps its points for the score objective cell below.
						if ( ! bossMap.ContainsKey (slot) ) {

						    SaveData.TotalBossesKilled++;

							int points = 0 ;

							switch ( slot.BossType ) {
								case ( M3Slot.BossEnemyType.Tank ) :
									points = SCORE_BOSS_KILL_TANK ;
									break ;

								case ( M3Slot.BossEnemyType.Icy ) :
									points = SCORE_BOSS_KILL_ICY ;
									break ;

								case ( M3Slot.BossEnemyType.Drake ) :
									points = SCORE_BOSS_KILL_DRAKE ;
									break ;

								default :
									break ;

							}

							bossMap.Add (slot, points);
							ScorePoints ( points, "???" ) ;
						}
					}
				}
				
				//  Time Bonus check
				if ( !M3Board.Main.BonusCascading && hasTimerLimit ) {
					
					if ( slot.timeBonus ) {
						receivingTimeBonus = true ;
						awardedTimeBonus = true;
						BoardIndicatorLayer.Main.DisplayTimeBonus( slot, delegate() { 
							// Five seconds are added when the bonus animation lands, still capped
							// by the level's maximum time.
							puzzleProgress.Limit += 5 ;
							SetTimerLimit ( puzzleProgress.Limit ) ;
							receivingTimeBonus = false ;
							PulseMovesLeft();
						}) ;
					} else if ( !awardedTimeBonus && j == (slots.Length - 1)) {
						awardedTimeBonus = true;
						puzzleProgress.Limit += 1;
						SetTimerLimit ( puzzleProgress.Limit ) ;
						IndicateMovesChange( "+1" ) ;
					}
				}
			} //  End of Slot Itteration
			
			bool scoreSlotFound = false ;
			M3Slot	scoreSlot = null ;
			
			// The first slot flagged for score display shows the popup, and the flag is consumed;
			// otherwise the middle slot is used, e.g. slots[2] of five.
			foreach ( M3Slot slot in slots ) {
				if ( slot.ScoreDisplay ) {
					slot.ScoreDisplay = false ;
					scoreSlotFound = true ;
					scoreSlot = slot ;
					break ;
				}
			}
			
			if ( !scoreSlotFound ) scoreSlot = slots[slots.Length/2] ;
			
			// On a score objective level, the first Score objective's cell counts up by the
			// group's points when the popup lands, and boss points go straight to the cell since
			// they are not in groupScore.
			if ( mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Score] ) {	//	Score Only Puzzle
				for ( int i = 0; i < mPuzzleCard.objectives.Length; i++ ) {
					
					PuzzleObjective objective = mPuzzleCard.objectives[i] ;
					
					if ( objective.type == PuzzleObjective.Type.Score ) {
						
  						Objective cell = objectiveCells[i];
						
						if ( cell.Score < objective.goal ) {
							BoardIndicatorLayer.Main.DisplayScoreObjective( scoreSlot, groupScore.ToString(), CascadeScaleTranslation(cascadeTier), delegate() { 
								cell.Score += groupScore ;
							});
						} else {
							BoardIndicatorLayer.Main.DisplayScore(scoreSlot, groupScore.ToString(), CascadeScaleTranslation(cascadeTier));
						}
						
						foreach ( M3Slot slot in bossMap.Keys ) {
							cell.Score += bossMap[slot];
						}
						
						break ;
					
					}
				}
			
			} else {	//	Uses Goals
				
				for ( int i = 0; i < mPuzzleCard.objectives.Length; i++ ) {
					
					PuzzleObjective objective = mPuzzleCard.objectives[i] ;
					Objective cell = objectiveCells[i];
					
					// Objectives not driven by indicator callbacks, such as clear, ingredient and
					// survive, have their cells synced directly to progress.
					if ( 	objective.type != PuzzleObjective.Type.Score &&
						    objective.type != PuzzleObjective.Type.Gem &&
							objective.type != PuzzleObjective.Type.Kill &&
							objective.type != PuzzleObjective.Type.Boss ) 
					{
						cell.Score	= objective.progress ;
					}
				}
				BoardIndicatorLayer.Main.DisplayScore(scoreSlot, groupScore.ToString(), CascadeScaleTranslation(cascadeTier));
			}
			
			gemsClearedThisTurn = true ;
			
			bool zombieKilled = false ;
			
			// Second pass over the group: it sets the bleed flag, sends a kill indicator per
			// zombie slot to each Kill cell below its goal, and bumps Boss cells at once.
			for ( int i = 0; i < slots.Length; i++ ) {
				M3Slot slot = slots[i] ;
				
				if ( slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Bleed ) {
					bloodClearedThisTurn = true ;
				}
				
				else if ( slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Zombie ) {
					
					zombieKilled = true;
					
					for ( int j = 0; j < mPuzzleCard.objectives.Length; j++ ) {
					
						PuzzleObjective objective = mPuzzleCard.objectives[j] ;
						
						if ( objective.type == PuzzleObjective.Type.Kill ) {
							Objective cell = objectiveCells[j];
							if ( cell.Score < objective.goal )
							{
								BoardIndicatorLayer.Main.DisplayKillObjective( slot, delegate() { 
									cell.Score++ ;
								});
							}
						}
					}
					
				} else if ( slot.IsBoss ) {
					
					for ( int j = 0; j < mPuzzleCard.objectives.Length; j++ ) {
						
						PuzzleObjective objective = mPuzzleCard.objectives[j] ;
						Objective cell = objectiveCells[j];
						
						if ( objective.type == PuzzleObjective.Type.Boss ) {
							
							if ( cell.Score < objective.goal )
								cell.Score++;
						}
					}
				}
			}
			
			if ( zombieKilled ) AudioController.Main.PlaySound ( "zombie_death", false ) ;
			
		}
	
	/// <summary>
	/// Evaluates a finished turn: it checks win and lose, announces the combo, handles running out
	/// of moves or time, resets per-turn flags and takes a life on the first turn.
	/// </summary>
	public	void	EndOfTurn	()
	
		{ 
			if ( actionLock ) return ;
			
			if ( gemsClearedThisTurn || MadnessEnded || specialSwap ) {
				
				//  Process Objectives (fire)
				ProcessActivePuzzle () ;
				
				//	Clear cascade
				if ( !MadnessStarted ) AnnounceCascade ( cascadeTier ) ;
				cascadeTier = 1 ;
				cascadeGemCount = 0 ;
				
				if ( victory )
				{	
					// The first victory starts the zombie madness with the leftover moves; once
					// madness has started, the next evaluated turn passes the level.
					if ( !MadnessStarted ) {
						zombieMadness.Madness ( extraMoves, false ) ;
					} else {
						PassLevel () ;
					}
				}
				
				else if ( hasTurnLimit ) {
					
					if (puzzleProgress.Limit <= TURN_COUNTDOWN_THRESHOLD)
					{
						PulseMovesLeft();
					}
					
					// Checked from the turn counter itself, so running out shows the continue
					// popup, which locks actions.
					if ( puzzleProgress.Limit <= 0 ) {
						SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Moves Popup - Displayed", new string[] { "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString() });
						WarningNoMoves () ;
					}
				}
				
				else if ( hasTimerLimit ) {
					
					// The out-of-time popup is held back while a time bonus is still animating in.
					if ( puzzleProgress.Limit <= 0 && !receivingTimeBonus) {
						SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Time Popup - Displayed", new string[] { "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString() });
						WarningNoMoves () ;
					}
				}
				
				gemsClearedThisTurn	= false ;
				specialSwap			= false ;
					
				hammerUsed			= false ;
				bodyguardUsed		= false ; 	
				
				bloodClearedThisTurn = false ;
				
				// The life is spent on the first evaluated turn, not on entering the level.
				if ( !lifePaid )
				{	
					SaveData.Lives -- ;
					lifePaid = true ;
				}
				
				
				if ( !MadnessStarted ) {
					CheckTutorialStep () ;
					globalTurn++;
				}
			}
		}	
	
	/// <summary>
	/// Advances Survive objectives and horde cycles once per evaluated turn, and marks victory when
	/// every objective is met.
	/// </summary>
	public	void	ProcessActivePuzzle	()
	
		{
			//  Lose condition
			for ( int i = 0; i < mPuzzleCard.objectives.Length; i++ ) {
				
				PuzzleObjective objective = mPuzzleCard.objectives[i] ;
				Objective cell = objectiveCells[i] ;
				
				if ( objective.type == PuzzleObjective.Type.Survive ) {
					objective.progress++ ;
					cell.Score = objective.progress ;
					// A Survive level fails as soon as no survivors remain on the board, unless
					// the level is locked or already won.
					if ( M3Board.Main.GetNumSurvivors () == 0 && !actionLock && !victory ) FailLevel () ;
				}
			}
			
			//  Win condition
			puzzleProgress.cycles++ ;
			
			bool puzzleComplete = true ;
			
			for ( int i = 0; i < mPuzzleCard.objectives.Length; i++ ) {
				
				PuzzleObjective	objective = mPuzzleCard.objectives[i] ;
				
				// Fire and Ice objectives with clearAll are complete only when the board has none
				// of those tiles left; every other objective needs progress at or above its goal.
				if ( objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Fire && objective.clearAll ) {
					if ( M3Board.Main.GetNumFireTiles() > 0 ) puzzleComplete = false ; 
				} else if ( objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Ice && objective.clearAll ) {
					if ( M3Board.Main.GetNumIceTiles () > 0 ) puzzleComplete = false ;
				} else {
					if ( objective.progress < objective.goal ) puzzleComplete = false ;
				}
			}
			
			if ( puzzleComplete ) {
				// Unused moves or seconds are banked for the madness bonus, but Survive levels
				// bank none.
				extraMoves += mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Survive] ? 0 : puzzleProgress.Limit ;
				victory = true ;
			}
		}
		
	/// <summary>
	/// Lets a kill or boss objective completed outside a normal clear end the turn at once, by
	/// forcing EndOfTurn through specialSwap.
	/// </summary>
	public	void	CheckZombieObjective	()
	
		{
			if ( mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Kill] && mPuzzleCard.GetProgressForType(PuzzleObjective.Type.Kill) >= mPuzzleCard.GetGoalForType(PuzzleObjective.Type.Kill) && !victory) {
				specialSwap = true;
				EndOfTurn();
			} else if ( mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Boss] && mPuzzleCard.GetProgressForType(PuzzleObjective.Type.Boss) >= mPuzzleCard.GetGoalForType(PuzzleObjective.Type.Boss ) && !victory) {
				specialSwap = true;
				EndOfTurn();
			}
		}
	
	/// <summary>
	/// Runs the enemy phase in a fixed order: zombies move, new matches cascade, bosses attack,
	/// protectors act, then the horde may spawn. Each step waits until board animations stop, so
	/// the steps never overlap.
	/// </summary>
	public	IEnumerator	TriggerNPCBattle	()
		
		{
			waitForNPC = true ;
			M3Board.Main.MoveZombies () ;
			while ( M3Board.Main.ShouldWaitForAnimations () ) {
				yield return new WaitForEndOfFrame () ;
			}
			
			if ( M3Board.Main.CheckForMatches ( null, null ).size > 0 ) M3Board.Main.StartCoroutine ( M3Board.Main.ProtectorCascade ( M3Board.Main.CheckForMatches ( null, null ) ) ) ;
			while ( M3Board.Main.ShouldWaitForAnimations () ) {
				yield return new WaitForEndOfFrame () ;
			}
			
			yield return StartCoroutine ( M3Board.Main.CheckBossAttacks () ) ;
			while ( M3Board.Main.ShouldWaitForAnimations () ) {
				yield return new WaitForEndOfFrame () ;
			}
			
			M3Board.Main.ProtectorsAction ( null, 255f ) ;
			while ( M3Board.Main.ShouldWaitForAnimations () ) {
				yield return new WaitForEndOfFrame () ;
			}
			
			if ( mPuzzleCard.ZombieHorde ) {
				//  NPC SPAWNING && Bonus		
				
				//	Have we cleared the board? Spawn instantly
				if ( M3Board.Main.GetNumZombies () == 0 && puzzleProgress.cycles < mPuzzleCard.SpawnRate - mPuzzleCard.MaxInstantSpawn) {
					puzzleProgress.cycles = mPuzzleCard.SpawnRate - mPuzzleCard.MaxInstantSpawn ;
				}

				// No wave spawns once the level is won; spawning resets the cycle count and
				// refreshes the board slots.
				if ( puzzleProgress.cycles >= mPuzzleCard.SpawnRate && !victory ) {
					HordeLayer.Main.SpawnHordeWave () ;
					puzzleProgress.cycles = 0 ;
					M3Board.Main.StartCoroutine ( M3Board.Main.CheckForSlotRefreshing () ) ;
				}
			}
			
			waitForNPC = false ;
		}
	
	void SetActivePuzzle ( PuzzleCard card )
	{
		PuzzleProgress setupProgress = new PuzzleProgress () ;
		// maxLimit must be set before Limit so the setter's cap applies: a 20-move card gets
		// maxLimit 0 and Limit 20, while a 90-second card gets maxLimit 90 and Limit 90.
		setupProgress.maxLimit = card.Objective_TurnLimit > 0 ? 0 : card.Objective_TimeLimit ;
		setupProgress.Limit = card.Objective_TurnLimit > 0 ? card.Objective_TurnLimit : card.Objective_TimeLimit ;
		puzzleProgress = setupProgress ;
		
		for ( int i = 0; i < card.objectives.Length; i++ ) {
			// Progress lives on the shared card objects, so it is zeroed here before each play.
			card.objectives[i].progress = 0 ;
			CreateObjective ( i, card.objectives[i] ) ;
		}
		
		// Survive levels show no limit even when the card also has a turn or time limit.
		if (card.ObjectiveMask[(int)PuzzleObjective.Type.Survive])
		{
			SetBlankLimit();
		}
		else if ( card.Objective_TurnLimit > 0 ) 
		{
			SetTurnLimit ( card.Objective_TurnLimit ) ;
		} 
		else if ( card.Objective_TimeLimit > 0 ) 
		{
			SetTimerLimit ( card.Objective_TimeLimit, true ) ;
		}
		else
		{
			SetBlankLimit();
		}
		
		// Regular levels open the crisis panel with the card; tutorial levels skip it, unlock
		// actions at once and start play logging.
		if (!IsTutorial())
		{
			NGUITools.SetActive ( crisisPanel.gameObject, true );
			crisisPanel.Setup ( card );
		}
		else
		{
			NGUITools.SetActive ( crisisPanel.gameObject, false );
			Main.ActionLock = false ;
			SingletonMonoBehaviour<LoggingManager>.Instance.StartPlay(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData);
		}
	}
	
	/// <summary>
	/// Spends one move on turn-limited levels; timed levels lose time only in Countdown.
	/// </summary>
	public	void	TurnTaken		()
		
		{
			if ( hasTurnLimit ) {
				puzzleProgress.Limit -- ; 
				SetTurnLimit ( puzzleProgress.Limit ) ;
			}
		}
	
	/// <summary>
	/// Adds points to the running score, the score label and the Score objective's progress when
	/// the card has one.
	/// </summary>
	public	void	ScorePoints		( int 	points, string source = "???" )
		{
			score			+= points ;
			scoreLabel.text  = score.ToString () ;
			
			PuzzleObjective objective = mPuzzleCard.GetObjectiveForType ( PuzzleObjective.Type.Score ) ;
			if ( objective != null ) objective.progress += points ;
		}
		
	public	void	ScoreKill		( PuzzleObjective.Type type )	
	
		{
			PuzzleObjective objective = mPuzzleCard.GetObjectiveForType ( type ) ;
			if ( objective != null ) objective.progress++ ;
		}
	
	/// <summary>
	/// Gold, Platinum and Super tiles are worth 50 each; any other type adds 0, though the label is
	/// still refreshed.
	/// </summary>
	public	void	ScorePoints		( M3Slot.SpecialSlotType type )
	
		{
			int points = 0 ;
			
				if ( type == M3Slot.SpecialSlotType.Gold  )		points = SCORE_BONUS_M4 ;
				if ( type == M3Slot.SpecialSlotType.Platinum )		points = SCORE_BONUS_PLATINUM ;
				if ( type == M3Slot.SpecialSlotType.Super )			points = SCORE_BONUS_M5 ;

			
			ScorePoints ( points ) ;
		}
		
	/// <summary>
	/// This and the following clear methods all add one to each Clear objective of their obstacle
	/// type and sync its cell; they are ignored while actionLock is set.
	/// </summary>
	public	void	BrushClear	()
	
		{
			if ( actionLock ) return ;
			
			for ( int i = 0; i < mPuzzleCard.objectives.Length; i++ ) {
					
				PuzzleObjective objective = mPuzzleCard.objectives[i] ;
				Objective cell = objectiveCells[i] ;
				
				if ( objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Slime ) {
					objective.progress++ ;
					cell.Score = objective.progress ;
				}
			}
		}
	
	public	void	BrickClear	()
	
		{
			if ( actionLock ) return ;
			
			for ( int i = 0; i < mPuzzleCard.objectives.Length; i++ ) {
					
				PuzzleObjective objective = mPuzzleCard.objectives[i] ;
				Objective cell = objectiveCells[i] ;
				
				if ( objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Brick ) {
					objective.progress++ ;
					cell.Score = objective.progress ;
				}
			}
		}
		
	public	void	FenceClear	()
	
		{
			if ( actionLock ) return ;
			
			for ( int i = 0; i < mPuzzleCard.objectives.Length; i++ ) {
					
				PuzzleObjective objective = mPuzzleCard.objectives[i] ;
				Objective cell = objectiveCells[i] ;
				
				if ( objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Fence ) {
					objective.progress++ ;
					cell.Score = objective.progress ;
				}
			}
		}
		
	public	void	CrateClear	()
	
		{
			if ( actionLock ) return ;
			
			for ( int i = 0; i < mPuzzleCard.objectives.Length; i++ ) {
					
				PuzzleObjective objective = mPuzzleCard.objectives[i] ;
				Objective cell = objectiveCells[i] ;
				
				if ( objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Crate ) {
					objective.progress++ ;
					cell.Score = objective.progress ;
				}
			}
		}
		
	public	void	VaultClear	()
	
		{
			if ( actionLock ) return ;
			
			for ( int i = 0; i < mPuzzleCard.objectives.Length; i++ ) {
					
				PuzzleObjective objective = mPuzzleCard.objectives[i] ;
				Objective cell = objectiveCells[i] ;
				
				if ( objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Vault ) {
					objective.progress++ ;
					cell.Score = objective.progress ;
				}
			}
		}
		
	public	void	FireClear	()
	
		{
			if ( actionLock ) return ;
			
			for ( int i = 0; i < mPuzzleCard.objectives.Length; i++ ) {
					
				PuzzleObjective objective = mPuzzleCard.objectives[i] ;
				Objective cell = objectiveCells[i] ;
				
				if ( objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Fire ) {
					objective.progress++ ;
					cell.Score = objective.progress ;
				}
			}
		}
		
	public	void	IceClear	()
	
		{
			if ( actionLock ) return ;
			
			for ( int i = 0; i < mPuzzleCard.objectives.Length; i++ ) {
					
				PuzzleObjective objective = mPuzzleCard.objectives[i] ;
				Objective cell = objectiveCells[i] ;
				
				if ( objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Ice ) {
					objective.progress++ ;
					cell.Score = objective.progress ;
				}
			}
		}
	
	/// <summary>
	/// Ticks once per second on timed levels while unlocked and unpaused, otherwise polling every
	/// frame. At zero, once the board is idle and no bonus is pending, a won level goes to madness
	/// or PassLevel, and an unfinished one shows the out-of-time popup, whose lock stops the
	/// ticking.
	/// </summary>
	IEnumerator	Countdown	()	
	
		{		
			while ( true ) {
				if ( hasTimerLimit && !actionLock && !Paused ) {
					
					yield return new WaitForSeconds ( 1 ) ;
					
					// After victory the remaining time stays frozen and is not reduced.
					if ( !victory ) {
						puzzleProgress.Limit -- ;
						if ( puzzleProgress.Limit < 0 ) puzzleProgress.Limit = 0 ;
						
						SetTimerLimit ( puzzleProgress.Limit ) ;
						
					}
					
					if ( puzzleProgress.Limit <= 0 && !M3Board.Main.ShouldWaitForAnimations () && !receivingTimeBonus ) {
						if ( victory ) {
							if ( !MadnessStarted ) {
								zombieMadness.Madness ( extraMoves, true ) ;
							} else {
								PassLevel () ;
							}
						}
						else {
							SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Time Popup - Displayed", new string[] { "Level = " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString() });
							WarningNoMoves () ;
						}
					}
					
				} else {
					yield return new WaitForEndOfFrame () ;
				}
			}
		}

	/// <summary>
	/// Does nothing without a tutorial step; when the tutorial deal was claimed in an earlier
	/// session, it frees the board, otherwise it blacks out the tiles to guide the player.
	/// </summary>
	private void CheckTutorialStep ( ) {
		
		if ( M3Board.Main.tutorial == null || BoardOverlayer.Main.NoTutorialStep() )
		{
			return;
		}	
			
		if (TutorialInfo.Main != null && SaveData.CheckDealHistory(TutorialInfo.Main.FreebieString) && currentFreebie != TutorialInfo.Main.FreebieString)
		{
			BoardOverlayer.Main.UnblackoutTiles();
		}
		else
		{
			BoardOverlayer.Main.BlackoutTiles();
		}
	}
			
	public bool IsTutorial()
	{
		return M3Board.Main.tutorial != null;
	}
	
	public bool IsTutorialStep() {
		return M3Board.Main.tutorial != null && !BoardOverlayer.Main.NoTutorialStep();
	}
		
	/// <summary>
	/// Ends a won level: locks actions, restores a life up to five, records stars, decides loot,
	/// saves score and stars and shows the leaderboard. Stars follow the card's goals; e.g. goals
	/// 1000, 2000 and 4000 with a score of 2500 give 2.
	/// </summary>
	private void PassLevel () {	
		
		actionLock = true ;
		
		//  Earn an extra life, up to 5
		if ( SaveData.Lives < 5) SaveData.Lives ++ ;
		
		//  report to flurry
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Display Success", new string[] { "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString() });
		
		NGUITools.SetActive ( resultsPanel.gameObject, true ) ;
		
		resultsPanel.GetComponent<ResultsPanel>().SetMessage ( true ) ;
		
		resultsPanel.GetComponent<ResultsPanel>().scoreLabel.text = score.ToString() ; 
		resultsPanel.GetComponent<ResultsPanel>().SetStars ( score, mPuzzleCard.starGoals ) ;
		
		int stars = 0 ;
		
		if ( score >= mPuzzleCard.starGoals[2] ) stars = 3 ;
		else if ( score >= mPuzzleCard.starGoals[1] ) stars = 2 ;
		else if ( score >= mPuzzleCard.starGoals[0] ) stars = 1 ;
		else stars = 0 ;
		
		// Loot is considered only while the level's saved stars are below three; waitForLoot tells
		// the results panel to hold the leaderboard for the loot flow.
		if ( SaveData.GetStars ( SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData ) < 3 ) {

			resultsPanel.GetComponent<ResultsPanel>().waitForLoot = true ;
			
			if (stars == 3)
			{
				// Rewards apply off the master path or from MIN_LOOT_AVAIL_LEVEL up; a three-star
				// clear there gets its card reward, while a lower clear is only offered loot.
				if (!SingletonMonoBehaviour<SceneManager>.Instance.IsCurrentlyMaster || SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level >= MIN_LOOT_AVAIL_LEVEL)
				{
					if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.rewardType == LevelRewardType.DefaultReward)
					{
						DisplayCoinReward();
					}
					else if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.rewardType == LevelRewardType.CoinReward)
					{
						DisplayCoinReward(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.rewardAmount);
					}
					else
					{
						DisplayLoot(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.rewardType, SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.rewardAmount);
					}
				}
				else
				{
					if (!SingletonMonoBehaviour<SceneManager>.Instance.IsCurrentlyMaster || SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level >= MIN_LOOT_AVAIL_LEVEL)
					{
						lootPanel.ShowLootAvailable();
					}
					else
					{
						resultsPanel.GetComponent<ResultsPanel>().waitForLoot = false;
					}
				}
			}
			else
			{
				if (!SingletonMonoBehaviour<SceneManager>.Instance.IsCurrentlyMaster || SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level >= MIN_LOOT_AVAIL_LEVEL)
				{
					lootPanel.ShowLootAvailable();
				}
				else
				{
					resultsPanel.GetComponent<ResultsPanel>().waitForLoot = false;
				}

			}

		} else {  //	No loot => Show leaderboard now
			resultsPanel.GetComponent<ResultsPanel>().waitForLoot = false ;
		} 
		
		SingletonMonoBehaviour<SceneManager>.Instance.LastLevelPlayed = SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level;
		
		SaveData.SaveScore ( SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData, score, true ) ;
		SaveData.SaveStars ( SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData, stars, true ) ;
		SaveData.CheckAndCountVictory ( score, mPuzzleCard.starGoals ) ;
		
		SingletonMonoBehaviour<LoggingManager>.Instance.EndPlay(score, stars, UpdateProgressData.PlayOutcome.Won, M3Board.Main.TurnCount, M3Board.Main.PauseCount);

		resultsPanel.GetComponent<ResultsPanel>().ShowLeaderboard();
	}
			
	/// <summary>
	/// Ends a lost level, or a quit level when quit is true; both are logged with zero stars and
	/// show progress and the leaderboard.
	/// </summary>
	public	void	FailLevel	( bool quit = false ) 
	
		{
			actionLock = true ;
			
			//  report to flurry
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Display Fail", new string[] { "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString() });

			NGUITools.SetActive ( resultsPanel.gameObject, true ) ;
			resultsPanel.GetComponent<ResultsPanel>().SetMessage ( false ) ;
			resultsPanel.GetComponent<ResultsPanel>().ShowProgress ( mPuzzleCard ) ;
			
			SingletonMonoBehaviour<SceneManager>.Instance.LastLevelPlayed = SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level;
						
			if ( quit ) {
				SingletonMonoBehaviour<LoggingManager>.Instance.EndPlay(score, 0, UpdateProgressData.PlayOutcome.Quit, M3Board.Main.TurnCount, M3Board.Main.PauseCount);
			} else {
				SingletonMonoBehaviour<LoggingManager>.Instance.EndPlay(score, 0, UpdateProgressData.PlayOutcome.Lost, M3Board.Main.TurnCount, M3Board.Main.PauseCount);
			}
			
			resultsPanel.GetComponent<ResultsPanel>().ShowLeaderboard();
		}
	
	/// <summary>
	/// DefaultReward picks a powerup by weight from those unlocked at this level (hammer 50,
	/// grenade 30, reinforce 20); any other reward type maps straight to its powerup, with the
	/// hammer as the starting value.
	/// </summary>
	private void DisplayLoot(LevelRewardType rewardType = LevelRewardType.DefaultReward, int rewardAmount = 1)
	{
		if (rewardType == LevelRewardType.DefaultReward)
		{
			BetterList<KeyValuePair<PowerUps.Type, float>> candidateList = new BetterList<KeyValuePair<PowerUps.Type, float>>();
			
			if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level >= PowerUps.LEVEL_DROP_HAMMER)
			{
				candidateList.Add(new KeyValuePair<PowerUps.Type, float>(PowerUps.Type.GameHammer, 50));
			}
			
			if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level >= PowerUps.LEVEL_DROP_GRENADE)
			{
				candidateList.Add(new KeyValuePair<PowerUps.Type, float>(PowerUps.Type.GameGrenade, 30));
			}
			
			if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level >= PowerUps.LEVEL_DROP_REINFORCE)
			{
				candidateList.Add(new KeyValuePair<PowerUps.Type, float>(PowerUps.Type.GameReinforce, 20));
			}
			
			PowerUps.Type reward = LootTable(candidateList);

			lootPanel.ShowLootReward(reward, 1);

			lootPanel.itemSprite.spriteName = lootPanel.iconSprites[(int)reward];
		}
		else
		{
			PowerUps.Type reward = PowerUps.Type.GameHammer;
			
			if (rewardType == LevelRewardType.HammerReward)
			{
				reward = PowerUps.Type.GameHammer;
			}
			else if (rewardType == LevelRewardType.GrenadeReward)
			{
				reward = PowerUps.Type.GameGrenade;
			}
			else if (rewardType == LevelRewardType.BodyguardReward)
			{
				reward = PowerUps.Type.GameReinforce;
			}
			
			lootPanel.ShowLootReward(reward, rewardAmount);

			lootPanel.itemSprite.spriteName = lootPanel.iconSprites[(int)reward];
		}
		
	}
	
	/// <summary>
	/// With no amount given, rolls between 0 and 1 and subtracts the five configured rates in turn;
	/// the first rate that takes the roll below zero picks a reward of 1 to 5. With rates 0.5, 0.3,
	/// 0.1, 0.05 and 0.05, a roll of 0.6 gives 2, and a roll above the sum of the rates shows
	/// nothing.
	/// </summary>
	private void DisplayCoinReward(int rewardAmount = -1)
	{
		if (rewardAmount == -1)
		{
			float randomChance = Random.Range(0.0f, 1.0f);
			float[] rewardRates = new float[] { 
				SingletonMonoBehaviour<GameParameters>.Instance.GetFloatValue(GameParameters.Key.CoinRewardProbability1), 
				SingletonMonoBehaviour<GameParameters>.Instance.GetFloatValue(GameParameters.Key.CoinRewardProbability2), 
				SingletonMonoBehaviour<GameParameters>.Instance.GetFloatValue(GameParameters.Key.CoinRewardProbability3), 
				SingletonMonoBehaviour<GameParameters>.Instance.GetFloatValue(GameParameters.Key.CoinRewardProbability4), 
				SingletonMonoBehaviour<GameParameters>.Instance.GetFloatValue(GameParameters.Key.CoinRewardProbability5) };
			for (int i=0; i<rewardRates.Length; i++)
			{
				randomChance -= rewardRates[i];
				if (randomChance < 0)
				{
					lootPanel.ShowCoinReward(i + 1);
					break;
				}
			}
		}
		else
		{
			lootPanel.ShowCoinReward(rewardAmount);
		}
	}
	
	/// <summary>
	/// Weighted pick: it sums the weights, rolls in that range and returns the first entry whose
	/// running total reaches the roll. With weights 50, 30 and 20, a roll of 65 passes 50 and stops
	/// at 80, giving the second entry.
	/// </summary>
	private PowerUps.Type LootTable(BetterList<KeyValuePair<PowerUps.Type, float>> eligibleTypes)
	{
		//check total probability
		float totalProbability = 0;
		foreach (KeyValuePair<PowerUps.Type, float> item in eligibleTypes)
		{
			totalProbability += item.Value;
		}
		
		//pick a number between the min and the total
		float lootRoll = Random.Range(0, totalProbability);
		
		//find the first item whose running total reaches the roll
		float runningProbability = 0;
		
		foreach (KeyValuePair<PowerUps.Type, float> item in eligibleTypes)
		{
			runningProbability += item.Value;
			if (lootRoll <= runningProbability)
			{
				if(Debug.isDebugBuild) Debug.Log("Reward Loot: " + item.Key);
				return item.Key;
			}
		}
		
		return eligibleTypes[0].Key;
		
	}
		
	/// <summary>
	/// A slain survivor shows the fail banner for three seconds before failing the level, unless
	/// the level has already ended.
	/// </summary>
	public	void	CheckSurvivorSlain	()
	
		{
			if ( !actionLock ) StartCoroutine ( FailBanner () ) ;
		}
		
	IEnumerator	FailBanner	()
	
		{
			TweenPosition tweenPos = failBanner.GetComponent<TweenPosition>() ;
			
			tweenPos.Play ( true ) ;
			
			yield return new WaitForSeconds ( 3 ) ;
			
			FailLevel () ;
		}
	
	/// <summary>
	/// Grows by half for each continue popup: the first shows 1.0, the second 1.5 and the third
	/// 2.0.
	/// </summary>
	public float ContinueCostMultiplier { get { return 1 + 0.5f*continueCount ; } }
	
	/// <summary>
	/// Locks actions and opens the continue popup for moves or time; PlayOn or a fail clears the
	/// lock.
	/// </summary>
	void WarningNoMoves () {
		continueCount++ ;
		
		actionLock = true ;
		
		if (hasTurnLimit)
		{
			preResultsPanel.limitType = PreResultsPanel.LimitType.Moves;
		}
		else if (hasTimerLimit)
		{
			preResultsPanel.limitType = PreResultsPanel.LimitType.Time;
		}
		
		NGUITools.SetActive ( preResultsPanel.gameObject, true ) ;
	}
	
	/// <summary>
	/// Adds the bought moves or seconds and resumes play; time stays capped at the level's maximum.
	/// </summary>
	public	void	PlayOn	( int extraMoves ) {
		puzzleProgress.Limit += extraMoves ; 
		
		if ( hasTurnLimit ) {
			SetTurnLimit ( puzzleProgress.Limit ) ;
		} else if ( hasTimerLimit ) {
			SetTimerLimit ( puzzleProgress.Limit ) ;
		}
		
		actionLock = false ;
	}
	
	/// <summary>
	/// Opens the same continue popup for too much fire, which ClearFireAndPlayOn answers.
	/// </summary>
	public	void	WarningTooMuchFire () {
		continueCount++ ;	
		
		actionLock = true ;

		preResultsPanel.limitType = PreResultsPanel.LimitType.Fire ;
		NGUITools.SetActive ( preResultsPanel.gameObject, true ) ;
	}
	
	public	void	ClearFireAndPlayOn ( float clearFactor ) {	
		
		M3Board.Main.ClearFire ( clearFactor ) ;
		actionLock = false ;
		
	}
	
	public	void	EndGame	()

		{
			FailLevel () ;
		}
	
	/// <summary>
	/// Menus open only while actions are unlocked and the board is idle; opening options also
	/// collapses the drop menu.
	/// </summary>
	void ToggleOptions	()

		{	
			if ( !actionLock && !M3Board.Main.ShouldWaitForAnimations () ) {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Drop-down Menu - Exit Clicked");
				
				if ( !NGUITools.GetActive ( optionsPanel ) ) {
					mapMenu.ToggleDropMenu () ;
					OverlayPopup.Display ( optionsPanel, false ) ;
				} else {
					OverlayPopup.Dismiss ( optionsPanel ) ;
				}
			}
		}
		
	void ToggleHelp		()	
	
		{
			if ( !actionLock && !M3Board.Main.ShouldWaitForAnimations () ) {
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Drop-down Menu - Help Clicked");
				NGUITools.SetActive ( helpPanel, !NGUITools.GetActive( helpPanel ) ) ;
				if (NGUITools.GetActive( helpPanel)) helpPanel.GetComponent<TutorialPanel>().GotoPage(0) ;
				mapMenu.ToggleDropMenu () ;
			}
		}
		
	void DismissGuy ()
	
		{
			BoardOverlayer.Main.DismissGuy(globalTurn);
		}
	
	/// <summary>
	/// Changes the label only when decrement is true and the label holds a number; a blank limit
	/// label is left alone.
	/// </summary>
	public	void	PulseMovesLeft	( bool decrement = false )
	
		{
			if ( decrement ) {
				int val;
				int amount = 1;

				if ( int.TryParse ( limitLabel.text, out val ) ) {
					val = val - amount;
					limitLabel.text = val.ToString();
				}
			}
		}
		
	public	void	PulseMovesZero	()
	
		{
			limitLabel.text = "0" ;
		}

	/// <summary>
	/// Reuses the first inactive pooled label, or makes a new one beside the limit label; it copies
	/// the limit label's style and position so the change appears to float off it.
	/// </summary>
	public void IndicateMovesChange(string text)
	{
		//find an inactive label
		UILabel indicator = null;
		
		foreach(UILabel label in movesIndicatorPool)
		{
			if(indicator == null && !NGUITools.GetActive(label.gameObject))
			{
				indicator = label;
				NGUITools.SetActive(indicator.gameObject, true);
			}
		}
		
		if(indicator == null)
		{
			//spawn a new one
			indicator = NGUITools.AddChild<UILabel>(limitLabel.transform.parent.gameObject);
			movesIndicatorPool.Add(indicator);
		}
		
		indicator.color = limitLabel.color;
		indicator.depth = limitLabel.depth;
		indicator.font = limitLabel.font;
		indicator.pivot = limitLabel.pivot;
		indicator.shrinkToFit = limitLabel.shrinkToFit;
		indicator.gameObject.layer = limitLabel.gameObject.layer;
		indicator.transform.localPosition = limitLabel.transform.localPosition;
		indicator.transform.localScale = limitLabel.transform.localScale;
		indicator.text = text;
		
		StartCoroutine(AnimateMovesChangeIndicator(indicator));
	}
	
	private float movesIndicatorDelay = 0f;
	
	/// <summary>
	/// Each label adds 0.1 s to a shared delay so labels made together stagger, e.g. 0.1 s and 0.2
	/// s; Update decays the delay back to zero. The label is hidden after its tween so the pool can
	/// reuse it.
	/// </summary>
	private IEnumerator AnimateMovesChangeIndicator(UILabel indicator)
	{
		movesIndicatorDelay += 0.1f;
		TweenPosition.Begin ( indicator.gameObject, 1f, indicator.transform.localPosition + Vector3.down * 50 ).delay = movesIndicatorDelay;
		TweenAlpha.Begin ( indicator.gameObject, 1f, 0 ).delay = movesIndicatorDelay;
		yield return new WaitForSeconds (1f + movesIndicatorDelay) ;
		NGUITools.SetActive ( indicator.gameObject, false ) ;
	}
		
	public	void	NoMovesBanner	()
		
		{
			StartCoroutine ( ShowNoMovesBanner () ) ;
		}
		
	/// <summary>
	/// Pauses the level for the 1.5 seconds the banner shows, by adding one pause request and then
	/// releasing it.
	/// </summary>
	IEnumerator	ShowNoMovesBanner	()

		{
			NGUITools.SetActive ( noMovesPopup, true ) ;
			Paused = true ;
			
			yield return new WaitForSeconds ( 1.5f ) ;
			
			NGUITools.SetActive ( noMovesPopup, false ) ;
			Paused = false ;
		}	
	
	/// <summary>
	/// Fills the bar as a fraction of the three-star score, e.g. 1000 of 4000 gives 0.25, and plays
	/// each star's sheen once; the sound is muted during the bonus cascade.
	/// </summary>
	void UpdateProgressBar () {
		progressBar.fillAmount = (float)score / (float)mPuzzleCard.starGoals[2] ;
		
		if ( score >= mPuzzleCard.starGoals[0] && !star_reached[0] ) {
			star1_anchor.GetComponent<Animator>().Play ( "star_sheen" ) ;
			if (!M3Board.Main.BonusCascading) AudioController.Main.PlaySound("star_earned", false);
			starShine1.Play () ;
			star_reached[0] = true ;
		}
		
		if ( score >= mPuzzleCard.starGoals[1] && !star_reached[1] ) {
			star2_anchor.GetComponent<Animator>().Play ( "star_sheen" ) ;
			if (!M3Board.Main.BonusCascading) AudioController.Main.PlaySound("star_earned", false);
			starShine2.Play () ;
			star_reached[1] = true ;
		}
		
		if ( score >= mPuzzleCard.starGoals[2] && !star_reached[2] ) {
			star3_anchor.GetComponent<Animator>().Play ( "star_sheen" ) ;
			if (!M3Board.Main.BonusCascading) AudioController.Main.PlaySound("star_earned", false);
			starShine3.Play () ;
			star_reached[2] = true ;
		}
	}
	
	/// <summary>
	/// Shows the buy button at zero stock and the owned button with a count otherwise; on the
	/// master path it hides powerups whose unlock level has not been reached, and never shows them
	/// again here.
	/// </summary>
	void UpdatePowerupInventory ()
	
		{
			int powerUp1Qty = SaveData.GetPowerUpInventory ( "pu_game_hammer" ) ;
			powerUpQty1.text = powerUp1Qty.ToString() ;
			
			NGUITools.SetActive ( powerUpBuy1, powerUp1Qty == 0 ) ;
			NGUITools.SetActive ( powerUpOwned1, powerUp1Qty > 0 ) ;
			
			int powerUp2Qty = SaveData.GetPowerUpInventory ( "pu_game_grenade" ) ;
			powerUpQty2.text = powerUp2Qty.ToString() ;
			
			NGUITools.SetActive ( powerUpBuy2, powerUp2Qty == 0 ) ;
			NGUITools.SetActive ( powerUpOwned2, powerUp2Qty > 0 ) ;
			
			int powerUp3Qty = SaveData.GetPowerUpInventory ( "pu_game_reinforce" ) ;
			powerUpQty3.text = powerUp3Qty.ToString() ;
			
			NGUITools.SetActive ( powerUpBuy3, powerUp3Qty == 0 ) ;
			NGUITools.SetActive ( powerUpOwned3, powerUp3Qty > 0 ) ;
			
			//  Check unlocks
			
			if (SingletonMonoBehaviour<SceneManager>.Instance.IsCurrentlyMaster && SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level < PowerUps.LEVEL_REQ_HAMMER)
				NGUITools.SetActive ( powerUpObject1, false ) ;
			
			if (SingletonMonoBehaviour<SceneManager>.Instance.IsCurrentlyMaster && SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level < PowerUps.LEVEL_REQ_GRENADE)
				NGUITools.SetActive ( powerUpObject2, false ) ;
			
			if (SingletonMonoBehaviour<SceneManager>.Instance.IsCurrentlyMaster && SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level < PowerUps.LEVEL_REQ_REINFORCE)
				NGUITools.SetActive ( powerUpObject3, false ) ;
		}
		
	
	public	bool	ActionLock			{ get { return actionLock ; } set { actionLock = value ; } }
	public	bool	WaitForNPC			{ get { return waitForNPC ; } set { waitForNPC = value ; } }
	
	public	bool	SpecialSwap			{ get { return specialSwap ; }		set { specialSwap = value ; } }
	/// <summary>
	/// The setter ignores its value and always stores 1.
	/// </summary>
	public	int		CascadeMultiplier	{ get { return cascadeMultiplier ; }	set { cascadeMultiplier = 1 ; } }		//	Don't set higher than one anymore
	
	
	public	bool 	MadnessStarted		{ get { return bonusCascadeStarted ; }	set { bonusCascadeStarted = value ; } }
	/// <summary>
	/// True only after the madness has both started and been marked finished.
	/// </summary>
	public	bool	MadnessEnded		{ get { return bonusCascadeStarted && bonusCascadeFinished ; }	set { bonusCascadeFinished = value ; } }
			
	/// <summary>
	/// Reports a special tutorial only while its guide overlay is showing, so powerup buttons are
	/// restricted just during that guide.
	/// </summary>
	TutorialInfo.SpecialTutorial GetCurrentTutorial()
	{
		if(TutorialInfo.Main != null)
		{
			if(TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.HammerTutorial && NGUITools.GetActive(hammerTutorial))
				return TutorialInfo.SpecialTutorial.HammerTutorial;
			
			if(TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.GrenadeTutorial && NGUITools.GetActive(grenadeTutorial))
				return TutorialInfo.SpecialTutorial.GrenadeTutorial;
			
			if(TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.ProtectorTutorial && NGUITools.GetActive(protectorTutorial))
				return TutorialInfo.SpecialTutorial.ProtectorTutorial;
		}
		
		return TutorialInfo.SpecialTutorial.None;
	}
	
	/// <summary>
	/// Ignored while locked, during madness, or while a guide for a different powerup is showing.
	/// With stock, it toggles hammer targeting; with none, it opens the use or buy popup, whose
	/// callback turns targeting on. Stock is removed later in HammerUsed.
	/// </summary>
	void HammerClicked	()
	
		{ 
			if ( actionLock || MadnessStarted || (GetCurrentTutorial () != TutorialInfo.SpecialTutorial.None && GetCurrentTutorial () != TutorialInfo.SpecialTutorial.HammerTutorial)) return ;
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("In-Game Panel - Sniper Shot Clicked", new string[] { "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString() });
			AudioController.Main.PlaySound ( "reload_sniper_rifle", false ) ;
			AudioController.Main.PlaySound("targetspotted", false);
			
			var isInTutorial = (TutorialInfo.Main != null && TutorialInfo.Main.specialTutorial != TutorialInfo.SpecialTutorial.None) ;
			
			if(isInTutorial)
			{
				NGUITools.SetActive(hammerTutorial, false);
			}
			if ( SaveData.GetPowerUpInventory ( "pu_game_hammer" ) > 0 && M3Board.Main.PowerUpMode == M3Board.PowerUp.Hammer ) {
				M3Board.Main.PowerUpMode = M3Board.PowerUp.None ;
				UpdateHammerButton () ;
			} else if ( SaveData.GetPowerUpInventory ( "pu_game_hammer" ) > 0 ) {
				M3Board.Main.PowerUpMode = M3Board.PowerUp.Hammer ;
				UpdateHammerButton () ;
			} else {
				UsePowerUp (PowerUps.Type.GameHammer, delegate() {
					M3Board.Main.PowerUpMode = M3Board.PowerUp.Hammer ;
					UpdateHammerButton () ;
				});
			}
		}
		
		/// <summary>
		/// Hammer targeting animates the button, shows the hint and dims the screen; leaving it
		/// restores the button sprite and removes the overlays.
		/// </summary>
		private void UpdateHammerButton () {
			if ( M3Board.Main.PowerUpMode == M3Board.PowerUp.Hammer ) {
				powerUpContainer1.GetComponent<UISpriteAnimation>().enabled = true ;
				NGUITools.SetActive(hammerTutorialText, true);
				NGUITools.SetActive(blackoutOverlay, true);
				NGUITools.SetActive(topBlackoutOverlay, true);
				NGUITools.SetActive(bottomBlackoutOverlay, true);
			} else {
				powerUpContainer1.GetComponent<UISpriteAnimation>().enabled = false ;
				powerUpContainer1.GetComponent<UISprite> ().spriteName = "btn_pu_yellow_inverse" ;
				NGUITools.SetActive(hammerTutorialText, false);
				NGUITools.SetActive(blackoutOverlay, false);
				NGUITools.SetActive(topBlackoutOverlay, false);
				NGUITools.SetActive(bottomBlackoutOverlay, false);
			}
		}
		
	/// <summary>
	/// Same toggle and gating as the hammer, for the bodyguard; stock is removed in BodyguardUsed.
	/// </summary>
	void BodyguardClicked	()
	
		{ 
			if ( actionLock || MadnessStarted ||(GetCurrentTutorial () != TutorialInfo.SpecialTutorial.None && GetCurrentTutorial () != TutorialInfo.SpecialTutorial.ProtectorTutorial)) return ;
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("In-Game Panel - Bodyguard Clicked", new string[] { "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString() });
			AudioController.Main.PlaySound ( "problem", false ) ;
			
			var isInTutorial = (TutorialInfo.Main != null && TutorialInfo.Main.specialTutorial != TutorialInfo.SpecialTutorial.None) ;
			
			if(isInTutorial)
			{
				NGUITools.SetActive(protectorTutorial, false);
			}
			if ( SaveData.GetPowerUpInventory ( "pu_game_reinforce" ) > 0 && M3Board.Main.PowerUpMode == M3Board.PowerUp.Bodyguard ) {
				M3Board.Main.PowerUpMode = M3Board.PowerUp.None ;
				UpdateBodyguardButton () ;
			} else if ( SaveData.GetPowerUpInventory ( "pu_game_reinforce" ) > 0 ) {
				M3Board.Main.PowerUpMode = M3Board.PowerUp.Bodyguard ;
				UpdateBodyguardButton () ;
			} else {
				UsePowerUp (PowerUps.Type.GameReinforce, delegate() {
					M3Board.Main.PowerUpMode = M3Board.PowerUp.Bodyguard ;
					UpdateBodyguardButton () ;
				});
			}
		}
		
		private void UpdateBodyguardButton () {
			if ( M3Board.Main.PowerUpMode == M3Board.PowerUp.Bodyguard ) {
				powerUpContainer3.GetComponent<UISpriteAnimation>().enabled = true ;
				NGUITools.SetActive(bodyguardTutorialText, true);
				NGUITools.SetActive(blackoutOverlay, true);
				NGUITools.SetActive(topBlackoutOverlay, true);
				NGUITools.SetActive(bottomBlackoutOverlay, true);

			} else {
				powerUpContainer3.GetComponent<UISpriteAnimation>().enabled = false ;
				powerUpContainer3.GetComponent<UISprite> ().spriteName = "btn_pu_green_inverse" ;
				NGUITools.SetActive(bodyguardTutorialText, false);
				NGUITools.SetActive(blackoutOverlay, false);
				NGUITools.SetActive(topBlackoutOverlay, false);
				NGUITools.SetActive(bottomBlackoutOverlay, false);
			}
		}
		
	/// <summary>
	/// The grenade always goes through the use popup, and its callback places a Super tile and
	/// removes one grenade at once.
	/// </summary>
	void GrenadeClicked	()
	
		{ 
			if ( actionLock || MadnessStarted ||(GetCurrentTutorial () != TutorialInfo.SpecialTutorial.None && GetCurrentTutorial () != TutorialInfo.SpecialTutorial.GrenadeTutorial)) return ;
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("In-Game Panel - Grenade Clicked", new string[] { "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString() });
			AudioController.Main.PlaySound ( "fireinthehole", false ) ;
			
			UsePowerUp (PowerUps.Type.GameGrenade, delegate() {
				M3Board.Main.CreateSpecialTiles ( M3Slot.SpecialSlotType.Super, 1, true , globalTurn) ;
				SaveData.RemovePowerUpInventory ( "pu_game_grenade", 1 ) ;
				AudioController.Main.PlaySound ( "fireball", false ) ;
				SingletonMonoBehaviour<LoggingManager>.Instance.LogPowerup("pu_game_grenade");
				SaveData.TotalGrenadesUsed ++ ;
			});
		}
	
	/// <summary>
	/// During any special tutorial the grenade guide is hidden and the popup is told it is a
	/// tutorial.
	/// </summary>
	void UsePowerUp ( PowerUps.Type type, BuyPowerUpPopup.UseDelegate onUse) {
		var isInTutorial = (TutorialInfo.Main != null && TutorialInfo.Main.specialTutorial != TutorialInfo.SpecialTutorial.None) ;
			
		if(isInTutorial)
		{
			NGUITools.SetActive(grenadeTutorial, false);
		}
			
		BuyPowerUpPopup.ShowPowerUpUse ( type, onUse, isInTutorial ) ;
	}
		
	/// <summary>
	/// Called once the hammer has hit: it spends one hammer, logs it and leaves targeting mode.
	/// </summary>
	public	void	HammerUsed		() {
		//  log powerup usage
		SaveData.RemovePowerUpInventory ( "pu_game_hammer", 1 ) ;
		SingletonMonoBehaviour<LoggingManager>.Instance.LogPowerup("pu_game_hammer");
		SaveData.TotalSniperShotsUsed ++ ;
		M3Board.Main.PowerUpMode = M3Board.PowerUp.None ;
		UpdateHammerButton () ;
		hammerUsed = true ;
	}
	
	public	void	BodyguardUsed	() {
		//  log powerup usage
		SaveData.RemovePowerUpInventory ( "pu_game_reinforce", 1 ) ;
		SingletonMonoBehaviour<LoggingManager>.Instance.LogPowerup("pu_game_reinforce");
		SaveData.TotalBodyguardsUsed ++ ;
		M3Board.Main.PowerUpMode = M3Board.PowerUp.None ;
		UpdateBodyguardButton () ;
		bodyguardUsed = true ;
	}
	
	public bool GemsClearedThisTurn {
		get {
			return gemsClearedThisTurn;
		}
		set {
			gemsClearedThisTurn = value;
		}
	}
	
	/// <summary>
	/// Announces a combo from the turn's tier: tier 3 needs 7 gems, 5 needs 13, 7 needs 19, 10
	/// needs 28, 13 needs 37 and 17 needs 49; the top two also report achievements.
	/// </summary>
	private void AnnounceCascade ( int tier ) {
	
		if ( tier >= 17 ) {
			comboWords.Animate ( "monstermatch" ) ;
			AudioController.Main.PlaySound ( "6_monster", false ) ;
			SingletonMonoBehaviour<AchievementManager>.Instance.ReportMonsterCombo();
		} else if ( tier >= 13 ) {
			comboWords.Animate ( "radical" ) ;
			AudioController.Main.PlaySound ( "5_radical", false ) ;
			SingletonMonoBehaviour<AchievementManager>.Instance.ReportRadicalCombo();
		} else if ( tier >= 10 ) {
			comboWords.Animate ( "thriller" ) ;
			AudioController.Main.PlaySound ( "4_thriller", false ) ;
		} else if ( tier >= 7 ) {
			comboWords.Animate ( "groovy" ) ;
			AudioController.Main.PlaySound ( "3_groovy", false ) ;
		} else if ( tier >= 5 ) {
			comboWords.Animate ( "funky" ) ;
			AudioController.Main.PlaySound ( "2_funky", false ) ;
		} else if ( tier >= 3 ) {
			comboWords.Animate ( "neato" ) ;
			AudioController.Main.PlaySound ( "1_neato", false ) ;
		}
				
	}
	
	/// <summary>
	/// Score popup scale for the same tier bands, from 1.0 up to 2.0.
	/// </summary>
	private float CascadeScaleTranslation ( int tier ) {
		
		if ( tier >= 17 ) {
			return 2f ;
		} else if ( tier >= 13 ) {
			return 1.83f ;
		} else if ( tier >= 10 ) {
			return 1.66f ;
		} else if ( tier >= 7 ) {
			return 1.5f ;
		} else if ( tier >= 5 ) {
			return 1.33f ;
		} else if ( tier >= 3 ) {
			return 1.16f ;
		} else {
			return 1f ; 
		}
		
	}

	/// <summary>
	/// Tapping the dimmed overlay cancels whichever powerup targeting mode is active.
	/// </summary>
	void BlackoutClicked()
	{
		if ( SaveData.GetPowerUpInventory ( "pu_game_hammer" ) > 0 && M3Board.Main.PowerUpMode == M3Board.PowerUp.Hammer ) {
			M3Board.Main.PowerUpMode = M3Board.PowerUp.None ;
			UpdateHammerButton () ;
		} else if ( SaveData.GetPowerUpInventory ( "pu_game_reinforce" ) > 0 && M3Board.Main.PowerUpMode == M3Board.PowerUp.Bodyguard ) {
			M3Board.Main.PowerUpMode = M3Board.PowerUp.None ;
			UpdateBodyguardButton () ;
		}
	}
	void OnStoryOverlayClick(GameObject overlay)
	{
		BoardOverlayer.Main.BlackoutTiles();
	}

}
