using UnityEngine;
using System.Collections;
using System;

[ExecuteInEditMode]
public class M3Slot : MonoBehaviour 
{
	public const string SPECIAL_HORZ_SUFFIX = "_horz";
	public const string SPECIAL_VERT_SUFFIX = "_vert";
	public const string SPECIAL_PLATINUM_SUFFIX = "_plat";
	public const string SPECIAL_TIMED_SUFFIX = "_time";
	
	public const string CONFLICT_WOUND = "wound";
	public const string CONFLICT_BLEED = "blood";
	public const string CONFLICT_FIRE = "fire";
	public const string CONFLICT_ZOMBIE = "zombie";
	public const string CONFLICT_CACHE = "cache";
	public const string CONFLICT_DEBRIS = "debris";
	
	public const string ZOMBIE_NORMAL = "zombie_limper";
	public const string ZOMBIE_FROST = "zombie_frost";
	public const string ZOMBIE_WALKER = "zombie";
	public const string ZOMBIE_ARMORED = "zombie_armored";
	public const string ZOMBIE_ARMORED_STUNNED = "zombie_armored_stunned";
	public const string ZOMBIE_PARTY = "party_zombie";
	
	public const string BOSS_ZOMBIE = "Orc Boss";
	public const string BOSS_ZOMBIE_SLAM = "Orc Attack";
	public const string BOSS_ZOMBIE_HURT = "Orc Hurt";
	public const float BOSS_ZOMBIE_OFFSET_X = 0.5f;
	public const float BOSS_ZOMBIE_OFFSET_Y = 0.5f;
	public const float BOSS_ZOMBIE_SCALE = 0.6f;
	
	public const string MINIBOSS_ZOMBIE = "Ice Dragon Idle";
	public const string MINIBOSS_ZOMBIE_SLAM = "Ice Dragon Attack";
	public const string MINIBOSS_ZOMBIE_HURT = "Ice Dragon Hurt";
	public const float MINIBOSS_ZOMBIE_OFFSET_X = 3f / 8f;
	public const float MINIBOSS_ZOMBIE_OFFSET_Y = 5.4f / 8f;
	public const float MINIBOSS_ZOMBIE_SCALE = 1f;
	
	public const string FIREBOSS_ZOMBIE = "Fire Dragon Idle";
	public const string FIREBOSS_ZOMBIE_SLAM = "Fire Dragon Attack";
	public const string FIREBOSS_ZOMBIE_HURT = "Fire Dragon Hurt";
	public const float FIREBOSS_ZOMBIE_OFFSET_X = 0.5f;
	public const float FIREBOSS_ZOMBIE_OFFSET_Y = 0.6f;
	public const float FIREBOSS_ZOMBIE_SCALE = 1f;
	
	public const string CONFLICT_CRATE_CRACKED = "crate_cracked";
	public const string CONFLICT_CRATE_SCRATCHED = "crate_scratched";
	public const string CONFLICT_CRATE_PRISTINE = "crate_pristine";
	
	public const string VAULT = "vault";
	public const string VAULT_HIT = "vault_hit";
	public const string VAULT_DISPERSE = "vault_disperse";
	public const string IGNITE_WOOD = "ignite_wood";
	public const string IGNITE_GAS = "ignite_gas";
	
	public const int FIRE_ZOMBIE_LIFETIME = 3;
	
	// Public types
	public enum Shape { Horizontal, Vertical, Crucible }
	public enum SlotType { Empty, Basic, Special, Conflict }
	public enum BasicSlotType { Ammo, Food, Gas, Armor, Water, Wood }
	public enum SpecialSlotType { Gold, Platinum, Super, Ingredient, Ghost, Crucible, VIP = 7, Protector }
	public enum ConflictSlotType { Wound, Bleed, Fire, Zombie, Crate, Debris, Boss, Vault }
	public enum EmptySlotType { EmptyDrop, NoDrop, Gap, Boss }
	public enum MobStatus { None, Stunned, Tapped }
	public enum Affliction { None, Imprisoned }
	public enum BossEnemyType { Tank, Icy, Drake }
	public enum BossAttackType { SpawnZombies, CastIce, CastFire }
	public enum CrateConditionLevel { Cracked, Scratched, Pristine }
	public enum CrateRewards { StripedTile, PulseTile, Grenade, Bodyguard, Limper, Walker, FrostZombie, ArmoredZombie, FireZombie }
	
	// General I-spector
	public bool setupSlot;
	public bool enhanced;
	public SpecialSlotType enhancedType;
	public bool suppressed;
	public bool isColorBound;
	public BasicSlotType colorBound;
	public bool timeBonus;
	public bool suppressScore;
	
	// Slot-specific parameters
	[SerializeField] SlotType type = SlotType.Basic;
	[SerializeField] BasicSlotType basicType;
	[SerializeField] SpecialSlotType specialType;
	[SerializeField] ConflictSlotType conflictType;
	[SerializeField] EmptySlotType emptyType;
	[SerializeField] HordeSpawnTile.ZombieType zombieType;
	
	// Crate stuff
	[SerializeField] CrateConditionLevel crateConditionLevel = CrateConditionLevel.Pristine;
	
	// Color bound stuff
	[SerializeField] BasicSlotType vaultColor;
	[SerializeField] int[] vaultDispersion = new int[] { 1, 3, 5 };
	int vaultHit;
	
	[SerializeField] bool lockBasicType;
	
	// Boss stuff
	Vector2 bossSize;
	int maxBossHealth;
	Color baseBossColor;
	[SerializeField] BossEnemyType bossType;
	[SerializeField] int bossHealth;
	[SerializeField] BossAttackType bossAttack;
	[SerializeField] int minBossAttackFrequency;
	[SerializeField] int maxBossAttackFrequency;
	[SerializeField] int minBossAttackCount;
	[SerializeField] int maxBossAttackCount;
	BossHealthBar healthBar; // Does not save
	
	// Association stuff
	[SerializeField] M3Slot associatedBossSlot;
	
	// Fire zombie
	int fireZombieAge;
	
	// Tutorial stuff
	[SerializeField] bool mTutorialTile;
	[SerializeField] int mTutorialStep;
	SpecialSlotType mDetonationType;
	bool mDetonationTypeLocked;
	int mImmune; // How many turns this tile is inedible
	bool mMarkedDetonation = true; // Mark this tile as affected by a powerup
	
	[NonSerialized] public string[] ZOMBIE_FIRE = {
		"zombie_fire_1",
		"zombie_fire_2",
		"zombie_fire_3",
		"zombie_fire_4"
	};
	
	[SerializeField] Shape mGoldType;
	Shape mShape; // Shape type, for detonations
	HordeSpawnTile.Direction mDirection; // Direction shuffle
	SlotType mOriginalType;
	ConflictSlotType mOriginalConflictType;
	int mDirectionDuration;
	int mNextBossAttack;
	int mGapValue;
	Affliction mAffliction;
	MobStatus mMobStatus;

	// Animation table
	Color BOSS_HURT_FLICKER_COLOR = new Color(1.0f, 0.0f, 0.0f);
	float[] BOSS_HURT_THRESHOLDS = new float[] { 0.1f, 0.5f };
	Color[] BOSS_HURT_COLORS = new Color[] { new Color(1.0f, 0.5f, 0.5f), new Color(1.0f, 0.75f, 0.75f) };
	float[] BOSS_HURT_SPEEDS = new float[] { 3.0f, 2.0f };
	
	bool dropAudio, scoreDisplay;				// Shorthand way of determining if the slot was once an audio or score type
	
	public static Vector3 SLOT_SCALE = new Vector3(1.2f, 1.2f, 1.0f);

	// Caching variables
	SpriteRenderer mSprite;
	Animator mSpriteAnimator;
	AEAnimator mAEAnimator;
	BoxCollider mCollider;
	float mSlotSize;
	int mCurrentAnimation;
	bool mDidSetAnimation;
	string mCurrentAnimationController = "SlotAnimations";

	void Awake()
	{
		// Get components from cache
		if (mSprite == null) mSprite = gameObject.GetComponent<SpriteRenderer>();
		if (mSprite == null) mSprite = gameObject.AddComponent<SpriteRenderer>();
		if (mSpriteAnimator == null) mSpriteAnimator = gameObject.GetComponent<Animator>();
		if (mSpriteAnimator == null) mSpriteAnimator = gameObject.AddComponent<Animator>(); // We will have to just assume the existence of the three animators after this
		if (mAEAnimator == null) mAEAnimator = gameObject.GetComponent<AEAnimator>();
		if (mAEAnimator == null) mAEAnimator = gameObject.AddComponent<AEAnimator>();
		if (mCollider == null) mCollider = gameObject.GetComponent<BoxCollider>();
		if (mCollider == null) mCollider = gameObject.AddComponent<BoxCollider>();

		// We always set this to true for now, because we don't want to release tile that doesn't have sprite animator
		mSpriteAnimator.enabled = true;
		
		// If some wiseass decides to nullify the sprite animator
		mSpriteAnimator.runtimeAnimatorController = M3SpriteData.Main.spriteAnimator;
		transform.localScale = SLOT_SCALE;
		
		Size = M3Board.SLOT_SIZE;
		
		// Animated zombies are immune
		if (Type == SlotType.Conflict && ConflictType == ConflictSlotType.Zombie && ZombieType == HordeSpawnTile.ZombieType.Armored)
			Immune = 1;
		
		maxBossHealth = bossHealth;
		UpdateBossHurtSpeed();
	}
	 
	// Blank out any dangling references
	// Don't reset everything to make prospect prefab saving
	void Reset()
	{
		type = SlotType.Basic;
		conflictType = ConflictSlotType.Wound;
		enhanced = false;
		suppressed = false;
		isColorBound = false;
		mImmune = 0;
		mMarkedDetonation = true;
		mAffliction = Affliction.None;
		timeBonus = false;
		suppressScore = false;
		
		associatedBossSlot = null;
		
		baseBossColor = Color.white;
		mSprite.color = Color.white;
		mSpriteAnimator.speed = 1.0f;
		mAEAnimator.Speed = 1.0f;
		// This is reset only when resetting, as otherwise we might be creating a new fire zombie
		// on an occupied tile and we'll need to keep track of its age
		fireZombieAge = 0;
		
		// Reset rotation
		gameObject.transform.localRotation = Quaternion.Euler( new Vector3(0f, 0f, 0f) );
	}
	 
	// Trade direction, zombie type, and conflict slot type
	public static void TradeZombieAttributes(ref M3Slot zombie, ref M3Slot slot)
	{
		// Swap
		SlotType tempType = slot.Type;
		slot.Type = zombie.OriginalType;
		zombie.OriginalType = tempType;
		
		BasicSlotType tempBasicType = slot.BasicType;
		slot.BasicType = zombie.BasicType;
		zombie.BasicType = tempBasicType;
		
		SpecialSlotType tempSpecialType = slot.SpecialType;
		slot.SpecialType = zombie.SpecialType;
		zombie.SpecialType = tempSpecialType;
		
		ConflictSlotType tempConflictType = slot.ConflictType;
		slot.ConflictType = zombie.OriginalConflictType;
		zombie.OriginalConflictType = tempConflictType;
		
		Shape tempDetonationShape = slot.DetonationShape;
		slot.DetonationShape = zombie.DetonationShape;
		zombie.DetonationShape = tempDetonationShape;
		
		bool tempEnhanced = slot.enhanced;
		slot.enhanced = zombie.enhanced;
		zombie.enhanced = tempEnhanced;
		
		bool tempSuppressed = slot.suppressed;
		slot.suppressed = zombie.suppressed;
		zombie.suppressed = tempSuppressed;
		
		bool tempColorBound = slot.isColorBound;
		slot.isColorBound = zombie.isColorBound;
		zombie.isColorBound = tempColorBound;
		
		bool tempMarkedDetonation = slot.MarkedDetonation;
		slot.MarkedDetonation = zombie.MarkedDetonation;
		zombie.MarkedDetonation = tempMarkedDetonation;
		
		// New Ingredient, VIP, and bodyguard don't kill zombies
		if ( (slot.Type == SlotType.Special && (slot.SpecialType == SpecialSlotType.Ingredient ||
			 slot.SpecialType == SpecialSlotType.VIP || slot.SpecialType == SpecialSlotType.Protector))
			|| zombie.ZombieType == HordeSpawnTile.ZombieType.Walker) {
			slot.Type = SlotType.Conflict;
			slot.ConflictType = ConflictSlotType.Wound;
		}
		
		// Freeze any tiles the zombie is on
		if (zombie.ZombieType == HordeSpawnTile.ZombieType.Frost) {
			if ( !BoardOverlayer.Main.HasJointTile(zombie, AttachTile.Type.Ice) )
				BoardOverlayer.Main.AttachIceAt(zombie);
		}
		// Ignite the tile with fire
		else if (zombie.ZombieType == HordeSpawnTile.ZombieType.Fire) {
			slot.Type = SlotType.Conflict;
			slot.ConflictType = ConflictSlotType.Fire;
			zombie.FireZombieAge++;
			
			AudioController.Main.PlaySound("fire_in");
			M3Board.Main.SetFireLoopVolume();
		}
		
		// The slot was not marked wood/gas, and thus cannot convert to the zombie on cascade
		if (zombie.OriginalType == SlotType.Conflict && zombie.OriginalConflictType == ConflictSlotType.Fire) {
			zombie.ZombieType = HordeSpawnTile.ZombieType.Fire;
			zombie.Immune = 0;
		}
	}
	
	void Update()
	{
		if (setupSlot) {
			setupSlot = false;
			SetupSlot();
		}
		
		// This is some convoluted shit. The .StringToHash hashes the name and give us an unique ID, since controllers
		// don't support multiple animations of the same name for some weird reason, we need to use an unique ID to substitute
		// We want to not set the animation if it's already the desired one, that's why we cache and check prior animation's ID
		// mDidSetAnimation is to allow the animation to at least play once before setting when we only have one animation clip
		if (!mDidSetAnimation) {
			AnimatorStateInfo stateInfo = mSpriteAnimator.GetCurrentAnimatorStateInfo(0);
			if (mSpriteAnimator.runtimeAnimatorController.name != mCurrentAnimationController || stateInfo.nameHash != mCurrentAnimation) {
				
				mSpriteAnimator.runtimeAnimatorController = GetAnimationController(mCurrentAnimationController);
				mSpriteAnimator.Play(mCurrentAnimation); // Even if it's portrait, the animation may be a dancing one, this will update all properly
				
				mDidSetAnimation = true;
				if (mCurrentAnimation == Animator.StringToHash("Empty")) {
					mSprite.sprite = null;
				}
			}
		}
	}
	 
	public override string ToString()
	{
		if (Type == SlotType.Special)
			return string.Format("[M3Slot: Name={0}, Type={1}, SpecialType={2}, BasicType={3}, Position={4}, Active={5}]", name, Type, SpecialType, BasicType, transform.localPosition, Active);
		else if (Type == SlotType.Empty)
			return string.Format("[M3Slot: Name={0}, Type={1}, EmptyType={2}, Position={3}, Active={4}]", name, Type, EmptyType, transform.localPosition, Active);
		else if (Type == SlotType.Conflict)
			return string.Format("[M3Slot: Name={0}, Type={1}, ConflictType={2}, Position={3}, Active={4}]", name, Type, ConflictType, transform.localPosition, Active);
		
		return string.Format("[M3Slot: Name={0}, Type={1}, BasicType={2}, Position={3}, Active={4}]", name, Type, BasicType, transform.localPosition, Active);
	}

	/* Variables */
	
	// Type of slot
	public SlotType Type {
		get	{
			return type;
		}
		
		set {		
			if (type != value) {
				type = value;

				setupSlot = true;
			}
		}
	}
	
	// Size
	public float Size {
		get	{
			return mCollider.size.x * transform.localScale.x;
		}
		
		set {
			if (mCollider.size.x * transform.localScale.x != value) {
				// Collider, because there's no way we're changing the mSprite size at this point
				mCollider.size = new Vector2(value / transform.localScale.x, value / transform.localScale.y);
				// We applied Vector2(value, value) as the collider size, and it is now Vector2(value, value) / 1.2 * 1.2
				// In other words, they are the same and everything works out fine!

				mSlotSize = mCollider.size.x;
			}
		}
	}
	
	// Type of basic slot
	public BasicSlotType BasicType {
	
		get	{
			return basicType;
		}
		
		set {
			if (basicType != value) {
				basicType = value;
							
				setupSlot = true;
			}
		}
	}
	
	// Type of special slot
	public SpecialSlotType SpecialType {
		get	{
			return specialType;
		}
		
		set {
			if (specialType != value) {
				specialType = value;
			
				setupSlot = true;
			}
		}
	}
	
	// Type of conflict slot
	public ConflictSlotType ConflictType {
		get	{
			return conflictType;
		}
		
		set {
			if (conflictType != value) {
				conflictType = value;
			
				setupSlot = true;
			}
		}
	}
	
	// Type of zombie
	public HordeSpawnTile.ZombieType ZombieType {
		get	{
			return zombieType;
		}
		
		set {
			if (zombieType != value) {
				zombieType = value;
				
				setupSlot = true;
			}
		}
	}
	
	// Type of empty slot
	public EmptySlotType EmptyType {
		get	{
			return emptyType;
		}
		
		set {
			if (emptyType != value) {
				emptyType = value;
			
				setupSlot = true;
			}
		}
	}
	
	public CrateConditionLevel CrateCondition {
		get { return crateConditionLevel; }
		set {
			if (crateConditionLevel != value) {
				crateConditionLevel = value;
				
				setupSlot = true;
			}
		}
	}
	
	// Type of color-bound conflict slot
	public BasicSlotType VaultColor {
		get { return vaultColor; }
		set {
			if (vaultColor != value) {
				vaultColor = value;
				setupSlot = true;
			}
		}
	}
	
	// Set the quantity of hits the vault needs to go through to disperse its content
	public void SetVaultDispersionHits(int numHits)
	{
		numHits = Mathf.Max(numHits, 1);
		Array.Resize(ref vaultDispersion, numHits);
	}
	
	// Animate the vault getting hit (getting warmer)
	public void AnimateVaultHit()
	{
		PlayAnimation(VAULT_HIT);
		AudioController.Main.PlaySound(VAULT_HIT);
	}
	
	// Animate the vault disperse (getting cold)
	public void AnimateVaultDisperse()
	{
		PlayAnimation(VAULT_DISPERSE);
		AudioController.Main.PlaySound("vault_unlock");
	}
	
	public int[] VaultDispersion {
		get { return vaultDispersion; }
		set { vaultDispersion = value; }
	}
	
	public int VaultHits {
		get { return vaultHit; }
		set {
			if (vaultHit != value) {
				vaultHit = value;
			}
		}
	}
	
	public bool LockBasicType {
		get { return lockBasicType; }
		set {
			if (lockBasicType != value) {
				lockBasicType = value;
			}
		}
	}
	
	public Vector2 BossSize {
		get { return bossSize; }
	}
	
	public BossEnemyType BossType {
		get { return bossType; }
		set {
			if (bossType != value) {
				bossType = value;
				setupSlot = true;
			}
		}
	}
	
	// Health of boss
	public int BossHealth {
		get {
			return bossHealth;
		}
		
		set {
			if (bossHealth != value) {
				bossHealth = value;
				
				UpdateBossHurtSpeed();
				
				// Update health bar
				if (healthBar != null)
					healthBar.Percentage = (float)bossHealth / (float)maxBossHealth;
			}
		}
	}
	
	// Boss's attack type
	public BossAttackType BossAttack {
		get { return bossAttack; }
		set {
			if (bossAttack != value) {
				bossAttack = value;
			}
		}
	}
	
	// Boss's minimum attack frequency - minimum number of moves to wait until attack
	public int MinBossAttackFrequency {
		get { return minBossAttackFrequency; }
		
		set {
			if (minBossAttackFrequency != value) {
				minBossAttackFrequency = value;
			}
		}
	}
	
	// Boss's maximum attack frequency - maximum number of moves to wait until attack
	public int MaxBossAttackFrequency {
		get { return maxBossAttackFrequency; }
		
		set {
			if (maxBossAttackFrequency != value) {
				maxBossAttackFrequency = value;
			}
		}
	}
	
	// Boss's minimum attack count - minimum slots to be replaced after attack
	public int MinBossAttackCount {
		get { return minBossAttackCount; }
		
		set {
			if (minBossAttackCount != value) {
				minBossAttackCount = value;
			}
		}
	}
	
	// Boss's maximum attack count - maximum slots to be replaced after attack
	public int MaxBossAttackCount {
		get { return maxBossAttackCount; }
		
		set {
			if (maxBossAttackCount != value) {
				maxBossAttackCount = value;
			}
		}
	}
	 
	public void DoBossHurtAnimation()
	{
		StartCoroutine(HurtFlicker(5));
		
		if (BossType == BossEnemyType.Tank)
			PlayBossAnimation(BOSS_ZOMBIE_HURT, BOSS_ZOMBIE, BOSS_ZOMBIE_OFFSET_X, BOSS_ZOMBIE_OFFSET_Y, BOSS_ZOMBIE_SCALE);
		else if (BossType == BossEnemyType.Icy)
			PlayBossAnimation(MINIBOSS_ZOMBIE_HURT, MINIBOSS_ZOMBIE, MINIBOSS_ZOMBIE_OFFSET_X, MINIBOSS_ZOMBIE_OFFSET_Y, MINIBOSS_ZOMBIE_SCALE);
		else if (BossType == BossEnemyType.Drake)
			PlayBossAnimation(FIREBOSS_ZOMBIE_HURT, FIREBOSS_ZOMBIE, FIREBOSS_ZOMBIE_OFFSET_X, FIREBOSS_ZOMBIE_OFFSET_Y, FIREBOSS_ZOMBIE_SCALE);
	}
	
	// Flicker the boss sprite
	IEnumerator HurtFlicker(int flickerCount)
	{
		for (int i = 0; i < flickerCount; i++) {
			mAEAnimator.Color = BOSS_HURT_FLICKER_COLOR;
			
			yield return new WaitForSeconds(0.03f);
			
			mAEAnimator.Color = baseBossColor;
			
			yield return new WaitForSeconds(0.03f);
		}
	}
	
	// Update boss hurt speed
	void UpdateBossHurtSpeed()
	{
		// Current percentage of health
		float perc = (float)bossHealth / (float)maxBossHealth;
		
		baseBossColor = Color.white;
		mAEAnimator.Color = Color.white;
		mAEAnimator.Speed = 1.0f;
		// Find the closest threshold that we fall into
		for (int i = 0; i < BOSS_HURT_THRESHOLDS.Length; i++) {
			if (perc <= BOSS_HURT_THRESHOLDS[i]) {
				baseBossColor = BOSS_HURT_COLORS[i];
				mAEAnimator.Color = BOSS_HURT_COLORS[i];
				mAEAnimator.Speed = BOSS_HURT_SPEEDS[i];
				
				break;
			}
		}
	}
	 
	// Count down and return if boss should perform attack
	public bool BossAttackTick()
	{
		// Set value if it's not set
		if (mNextBossAttack <= 0)
			mNextBossAttack = UnityEngine.Random.Range(minBossAttackFrequency, Mathf.Max(maxBossAttackFrequency, minBossAttackFrequency) + 1);
		
		mNextBossAttack--;
		
		if (mNextBossAttack <= 0)
			return true;
		
		return false;
	}
	 
	public int GetBossAttackCount()
	{
		return UnityEngine.Random.Range(minBossAttackCount, Mathf.Max(maxBossAttackCount, minBossAttackCount) + 1);
	}
	 
	public void DoBossAttackAnimation()
	{
		if (BossType == BossEnemyType.Tank)
			PlayBossAnimation(BOSS_ZOMBIE_SLAM, BOSS_ZOMBIE, BOSS_ZOMBIE_OFFSET_X, BOSS_ZOMBIE_OFFSET_Y, BOSS_ZOMBIE_SCALE);
		else if (BossType == BossEnemyType.Icy)
			PlayBossAnimation(MINIBOSS_ZOMBIE_SLAM, MINIBOSS_ZOMBIE, MINIBOSS_ZOMBIE_OFFSET_X, MINIBOSS_ZOMBIE_OFFSET_Y, MINIBOSS_ZOMBIE_SCALE);
		else if (BossType == BossEnemyType.Drake)
			PlayBossAnimation(FIREBOSS_ZOMBIE_SLAM, FIREBOSS_ZOMBIE, FIREBOSS_ZOMBIE_OFFSET_X, FIREBOSS_ZOMBIE_OFFSET_Y, FIREBOSS_ZOMBIE_SCALE);
	}
	
	/* Tutorial-use vars */
	
	public int Immune {
		get { return mImmune; }
		set { mImmune = Mathf.Max(value, 0); CheckStatus(); }
	}
	
	public bool MarkedDetonation {
		get { return mMarkedDetonation; }
		set { mMarkedDetonation = value; }
	}
	
	public Shape GoldType {
		get { return mGoldType; }
		set {
			mGoldType = value; // Shape, horizontal or vertical?
			SetupSpecialSlot();
		}
	}
	
	public Shape DetonationShape {
		get { return mShape; }
		set { mShape = value; }
	}
	
	public HordeSpawnTile.Direction Direction {
		set {
			mDirection = value;
			
			if (mDirection == HordeSpawnTile.Direction.East)
				gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 180f, 0));
			else if (mDirection == HordeSpawnTile.Direction.West)
				gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
		}
		get { return mDirection; }
	}
	
	public SlotType OriginalType {
		get { return mOriginalType; }
		set { mOriginalType = value; } // No setupSlot			
	}
	
	public ConflictSlotType OriginalConflictType {
		get { return mOriginalConflictType; }
		set { mOriginalConflictType = value; } // No setupSlot			
	}
	
	public int DirectionDuration {
		get { return mDirectionDuration; }
		set { mDirectionDuration = value; } // No setupSlot
	}
	
	public SpecialSlotType DetonationType {
		get { return mDetonationType; }
		set { mDetonationType = value; } // No setupSlot			
	}
	
	public int GapValue {
		get { return mGapValue; }
		set { mGapValue = value; } // No setupSlot
	}
	
	public Affliction AfflictionStatus {
		get { return mAffliction; }
		set { mAffliction = value; } // No setupSlot
	}
	
	public MobStatus SlotMobStatus {
		get { return mMobStatus; }
		set { mMobStatus = value; } // No setupSlot
	}
	
	// Shorthand for an audio related tile, do not allow to set manually except from a level designer's end
	public bool DropAudio {
		get { return dropAudio; }
		set { dropAudio = value; } // No setupSlot
	}
	
	// Shorthand for a score related tile, do not allow to set manually except from a level designer's end
	public bool ScoreDisplay {
		get { return scoreDisplay; }
		set { scoreDisplay = value; } // No setupSlot
	}
	
	public bool TutorialTile {
		get { return mTutorialTile; }
		set {
			if (mTutorialTile != value) {
				mTutorialTile = value;
			}
		}
	}
	
	public int TutorialStep {
		get { return mTutorialStep; }
		set {
			if (mTutorialStep != value) {
				mTutorialStep = value;
			}
		}
	}
	
	// Turn on and off slot effect
	void ToggleSlotEffect(bool toggle)
	{
		if (Application.isPlaying) {
			M3SlotEffect.Toggle(gameObject, toggle);
			
			if (toggle) {
				// Ignore all animations
				PlayAnimation("Empty");
			}
			
			mSpriteAnimator.enabled = !toggle;
			mAEAnimator.Active = !toggle;
			
			if (toggle) {
				// We need to turn off this way because the animation may be trying to animate the sprite
				// Under active toggle, it's fine because it's what we ignored before hand
				mSprite.sprite = null;
			}
		}
	}
	
	// Active state
	public bool Active
	{
		// Well, empty slot is always active
		get  { if (type == SlotType.Empty) return true; return mSprite.enabled; }
		
		set
		{
			if (type != SlotType.Empty && value != mSprite.enabled) {
				mSprite.enabled = value;
				
				StopTween<TweenSpriteAlpha>();
				
				// Reset alpha
				Color c = mSprite.color;
				if (value)
					c.a = 1.0f;
				mSprite.color = c;
				
				StopTween<TweenScale>();
				
				transform.localScale = SLOT_SCALE;

				LockBasicType = false;
				
				if (value) {
					// Reset states
					Reset();
				} else {
					// Destroy the health bar
					if (healthBar != null) {
						BoardOverlayer.Main.RemoveHealthbar(healthBar);
						healthBar = null;
					}

					// Turn off slot effect
					ToggleSlotEffect(false);
                    
                    mAEAnimator.Active = false;
				}
			}
		}
	}
	
	// Whether a slot should receive touches to be moved
	public bool Interactable {
		get {
			if (mAffliction == Affliction.Imprisoned)
				return false;
			
			if (BoardOverlayer.Main != null && BoardOverlayer.Main.HasJointTile(this, AttachTile.Type.Ice))
				return false;
			
			return (type == SlotType.Basic || type == SlotType.Special) && Active;
		}
	}
	
	// Whether a tile is currently movable, not the same as !Interactable!
	public bool Movable {
		get {
			if (mAffliction == Affliction.Imprisoned)
				return false;
			
			// Locked by ice
			if (BoardOverlayer.Main.HasJointTile(this, AttachTile.Type.Ice))
				return false;
			
			if (type == SlotType.Special) {
				// Drawing these away is a bad idea
				if (specialType == SpecialSlotType.VIP || specialType == SpecialSlotType.Protector)
					return false;
			}
			
			return (type == SlotType.Basic || type == SlotType.Special || type == SlotType.Conflict) && (!IsFixed || !Active);
		}
	}
	
	// Whether a slot has color
	public bool Coloured {
		get { return (type == SlotType.Basic || (type == SlotType.Special && specialType == SpecialSlotType.Gold) || (type == SlotType.Special && specialType == SpecialSlotType.Platinum)); }
	}
	
	// Whether a slot is indestructible
	public bool Indestructible {
		get {
			bool basicIndestructible = (type == SlotType.Special && (specialType == SpecialSlotType.Ingredient || specialType == SpecialSlotType.VIP || specialType == SpecialSlotType.Protector || specialType == SpecialSlotType.Ghost));
			
			return basicIndestructible;
		}
	}
	
	public bool NonEmpty {
		get { return type != SlotType.Empty; }
	}
	
	// Whether this slot is a floor, always treat slots that can't be seen as floors
	public bool Floor {
		get {
			if ((mAffliction == Affliction.Imprisoned || IsFixed) && Active) // Active should be true by default!
				return true;
			
			return type == SlotType.Empty && emptyType != EmptySlotType.Gap && Active;
		}
	}

	public bool IsGap {
		get { return type == SlotType.Empty && emptyType == EmptySlotType.Gap; }
	}
	
	// Whether this is a fixed slot, usually a conflict slot around us
	public bool IsFixed {
		get {
			return type == SlotType.Conflict &&
				  (conflictType == ConflictSlotType.Debris ||
				   conflictType == ConflictSlotType.Crate ||
				   conflictType == ConflictSlotType.Boss ||
				   conflictType == ConflictSlotType.Vault);
		}
	}
	
	// Whether this is a flipped slot, y rotation has to be 180 for it to be flipped
	public bool IsFlipped {
		get { return (transform.localRotation.y != 0 ? true : false); }
	}
	
	public bool IsBoss {
		get { return (type == SlotType.Conflict && conflictType == ConflictSlotType.Boss) || (type == SlotType.Empty && emptyType == EmptySlotType.Boss); }
	}

	/* Setup functions */
	void SetupSlot()
	{
		// We always destroy the healthbar, no matter what
		if (healthBar != null) {
			BoardOverlayer.Main.RemoveHealthbar(healthBar);
			healthBar = null;
		}
		
		// We always turn off slot effect because we're resetting the sprite
		ToggleSlotEffect(false);
		
		// Add new slot
		switch(type) {
			case SlotType.Empty:
				SetupEmptySlot();
			break;
			case SlotType.Basic:
				SetupBasicSlot();
			break;
			case SlotType.Special:
				SetupSpecialSlot();
			break;
			case SlotType.Conflict:
				SetupConflictSlot();
			break;
		}
	}
	
	// Initial setup of slot objects
	void SetupEmptySlot()
	{
		if (emptyType == EmptySlotType.EmptyDrop) {
			mSprite.enabled = true;
			
			PlayAnimation("arrow");
		}
		else {
			mSprite.enabled = false;
			mAEAnimator.Active = false;
		}
	}
	
	void SetupBasicSlot()
	{
		// The same animations are available for all ages
		PlayAnimation(basicType.ToString().ToLower());
		
		if (timeBonus) PlayAnimation(basicType.ToString().ToLower() + SPECIAL_TIMED_SUFFIX);
	}
	
	void SetupSpecialSlot()
	{
		mSprite.enabled = true;
		
		switch(specialType) {
			case SpecialSlotType.Gold:
				// Shape, horizontal or vertical?
				if (GoldType == Shape.Horizontal)
					PlayAnimation(basicType.ToString().ToLower() + SPECIAL_VERT_SUFFIX);
				else
					PlayAnimation(basicType.ToString().ToLower() + SPECIAL_HORZ_SUFFIX);
				mDetonationType = SpecialSlotType.Gold;
				break;
			
			case SpecialSlotType.Platinum:
				PlayAnimation(basicType.ToString().ToLower() + SPECIAL_PLATINUM_SUFFIX);
				mDetonationType = SpecialSlotType.Platinum;
			
				Immune = 1;
				break;
			
			case SpecialSlotType.Super:
				PlayAnimation("super");
				mDetonationType = SpecialSlotType.Super;
				break;
			
			case SpecialSlotType.Ghost:
				// How's this for late-evaluation?
				if (mDetonationType == SpecialSlotType.Platinum) {
					PlayAnimation(basicType.ToString().ToLower() + SPECIAL_PLATINUM_SUFFIX);
				} else if (mDetonationType == SpecialSlotType.Super) {
					PlayAnimation("super");
				}
				break;
			
			case SpecialSlotType.Ingredient:
				PlayAnimation("survivor");
				break;
			
			case SpecialSlotType.VIP:
				PlayAnimation("scientist");
				break;
			
			case SpecialSlotType.Protector:
				PlayAnimation("protector");
				break;
			
			case SpecialSlotType.Crucible:
				PlayAnimation(ZOMBIE_PARTY);
				break;
		}
	}
	
	void SetupConflictSlot()
	{
		mSprite.enabled = true;
		
		switch(conflictType) {
			case ConflictSlotType.Wound:
				PlayAnimation(CONFLICT_WOUND);
				break;
			
			case ConflictSlotType.Bleed:
				PlayAnimation(CONFLICT_BLEED);
				break;
			
			case ConflictSlotType.Fire:
				SetupFireSlot();
				break;
			
			case ConflictSlotType.Zombie:
				SetupZombieSlot();
				break;
			
			case ConflictSlotType.Crate:
				SetupCrateSlot();
				break;
			
			case ConflictSlotType.Debris:
				PlayAnimation(CONFLICT_DEBRIS);
				break;
			
			case ConflictSlotType.Boss:
				SetupBossSlot();
				break;
			
			case ConflictSlotType.Vault:
				SetupVaultSlot();
				break;
		}
	}
	
	void SetupFireSlot()
	{
		mSprite.enabled = true;
		
		PlayAnimation(CONFLICT_FIRE);
		ToggleSlotEffect(true);
	}
	 
	void SetupCrateSlot()
	{
		mSprite.enabled = true;
		
		switch(crateConditionLevel) {
			case CrateConditionLevel.Cracked:
				PlayAnimation(CONFLICT_CRATE_CRACKED);
				break;
			
			case CrateConditionLevel.Scratched:
				PlayAnimation(CONFLICT_CRATE_SCRATCHED);
				break;
			
			case CrateConditionLevel.Pristine:
				PlayAnimation(CONFLICT_CRATE_PRISTINE);
				break;
		}
	}
	 
	public void BreakOpenCrate()
	{
		// Tell the objective controller that we broke open the crate
		if (ObjectiveController.Main != null)
			ObjectiveController.Main.CrateClear();
		
		// Reset our state
		Reset();
		
		// Randomize type (okay, will have to create an event here)
		RandomizeBasicSlot();
		
		// There are so many rewards, we will need to compute the sum and use random instead
		float total = 0.0f;
        foreach (float val in M3Board.Main.crateRewardProbabilities)
            total += val;
        
        float chance = UnityEngine.Random.Range(0.0f, total);
        CrateRewards reward = CrateRewards.StripedTile; // Fall-through doesn't work on floating points
        for (int i = 0, length = M3Board.Main.crateRewardProbabilities.Length; i < length; i++) {
	        if (chance < M3Board.Main.crateRewardProbabilities[i]) {
	        	reward = (CrateRewards)i;
	        	break;
	        }
	        else
	        	chance -= M3Board.Main.crateRewardProbabilities[i];
        }
		
		// Set attributes
		switch(reward) {
			case CrateRewards.StripedTile:
				Type = SlotType.Special;
				SpecialType = SpecialSlotType.Gold;
				break;
			
			case CrateRewards.PulseTile:
				Type = SlotType.Special;
				SpecialType = SpecialSlotType.Platinum;
				break;
			
			case CrateRewards.Grenade:
				Type = SlotType.Special;
				SpecialType = SpecialSlotType.Super;
				break;
			
			case CrateRewards.Bodyguard:
				Type = SlotType.Special;
				SpecialType = SpecialSlotType.Protector;
				break;
			
			case CrateRewards.Limper:
				Type = SlotType.Conflict;
				ConflictType = ConflictSlotType.Zombie;
				ZombieType = HordeSpawnTile.ZombieType.Normal;
				break;
			
			case CrateRewards.Walker:
				Type = SlotType.Conflict;
				ConflictType = ConflictSlotType.Zombie;
				ZombieType = HordeSpawnTile.ZombieType.Walker;
				break;
			
			case CrateRewards.FrostZombie:
				Type = SlotType.Conflict;
				ConflictType = ConflictSlotType.Zombie;
				ZombieType = HordeSpawnTile.ZombieType.Frost;
				break;
			
			case CrateRewards.ArmoredZombie:
				Type = SlotType.Conflict;
				ConflictType = ConflictSlotType.Zombie;
				ZombieType = HordeSpawnTile.ZombieType.Armored;
				break;
			
			case CrateRewards.FireZombie:
				Type = SlotType.Conflict;
				ConflictType = ConflictSlotType.Zombie;
				ZombieType = HordeSpawnTile.ZombieType.Fire;
				break;
		}
	}
	
	void SetupZombieSlot()
	{
		mSprite.enabled = true;
		
		switch(zombieType) {
		case HordeSpawnTile.ZombieType.Normal:
			PlayAnimation(ZOMBIE_NORMAL);
			break;
		case HordeSpawnTile.ZombieType.Frost:
			PlayAnimation(ZOMBIE_FROST);
			break;
		case HordeSpawnTile.ZombieType.Walker:
			PlayAnimation(ZOMBIE_WALKER);
			break;
		case HordeSpawnTile.ZombieType.Armored:
			PlayAnimation(ZOMBIE_ARMORED);
			break;
		case HordeSpawnTile.ZombieType.Fire:
			float age = Mathf.Clamp((((float)fireZombieAge) / FIRE_ZOMBIE_LIFETIME) * (ZOMBIE_FIRE.Length - 1), 0.0f, ZOMBIE_FIRE.Length - 1);
			PlayAnimation(ZOMBIE_FIRE[(int)age]);
			break;
		}
	}
	
	void SetupBossSlot()
	{
		mSprite.enabled = true;
		
		if (BossType == BossEnemyType.Tank) {
			PlayBossAnimation(BOSS_ZOMBIE, string.Empty, BOSS_ZOMBIE_OFFSET_X, BOSS_ZOMBIE_OFFSET_Y, BOSS_ZOMBIE_SCALE);
			
			// Preload animations
			mAEAnimator.CacheAnimation(BOSS_ZOMBIE_HURT);
			mAEAnimator.CacheAnimation(BOSS_ZOMBIE_SLAM);
			
			/* Basic stats */
			bossSize = new Vector2(3, 3);
			
			bossAttack = BossAttackType.SpawnZombies;
		}
		else if (BossType == BossEnemyType.Icy) {
			PlayBossAnimation(MINIBOSS_ZOMBIE, string.Empty, MINIBOSS_ZOMBIE_OFFSET_X, MINIBOSS_ZOMBIE_OFFSET_Y, MINIBOSS_ZOMBIE_SCALE);
			
			// Preload animations
			mAEAnimator.CacheAnimation(MINIBOSS_ZOMBIE_HURT);
			mAEAnimator.CacheAnimation(MINIBOSS_ZOMBIE_SLAM);
			
			/* Basic stats */
			bossSize = new Vector2(2, 2);
			
			bossAttack = BossAttackType.CastIce;
		}
		else if (BossType == BossEnemyType.Drake) {
			PlayBossAnimation(FIREBOSS_ZOMBIE, string.Empty, FIREBOSS_ZOMBIE_OFFSET_X, FIREBOSS_ZOMBIE_OFFSET_Y, FIREBOSS_ZOMBIE_SCALE);
			
			// Preload animations
			mAEAnimator.CacheAnimation(FIREBOSS_ZOMBIE_HURT);
			mAEAnimator.CacheAnimation(FIREBOSS_ZOMBIE_SLAM);
			
			/* Basic stats */
			bossSize = new Vector2(3, 4);
			
			bossAttack = BossAttackType.CastFire;
		}
		
		// Become a boss
		AssociatedBossSlot = this;
		
		// Setup slots around our boss slot
		M3Board.Main.SetupBossVicinitySlots();
		
		// Setup health bar if necessary
		
		Vector2 healthBarOffset = Vector2.zero;
		Vector2 healthBarSize = Vector2.zero;
		if (BossType == BossEnemyType.Tank) {
			healthBarOffset = new Vector3(0, 120);
			healthBarSize = new Vector3(200, 16);
		}
		else if (BossType == BossEnemyType.Icy) {
			healthBarOffset = new Vector3(45, 130);
			healthBarSize = new Vector3(120, 8);
		}
		else if (BossType == BossEnemyType.Drake) {
			healthBarOffset = new Vector3(0, 200);
			healthBarSize = new Vector3(200, 16);
		}
		
		if (healthBar == null) {
			// Make health bar offset back front
			healthBar = BoardOverlayer.Main.AttachHealthBar(this, healthBarOffset);
		}
		
		if (healthBar != null) {
			// Update at all times
			healthBar.SetSize(healthBarSize);
			healthBar.Percentage = (float)bossHealth / (float)maxBossHealth;
		}
	}
	
	public M3Slot AssociatedBossSlot
	{
		get { return associatedBossSlot; }
		set { associatedBossSlot = value; }
	}

	/* Tutorial setup phase */
	 
	public void TransformSlotIntoZombie()
	{
		// There are so many rewards, we will need to compute the sum and use random instead
		float total = 0.0f;
        foreach (float val in M3Board.Main.bossSpawnZombieAttackProbabilities)
            total += val;
        
        float chance = UnityEngine.Random.Range(0.0f, total);
        HordeSpawnTile.ZombieType reward = HordeSpawnTile.ZombieType.Normal; // Fall-through doesn't work on floating points
        for (int i = 0, length = M3Board.Main.bossSpawnZombieAttackProbabilities.Length; i < length; i++) {
	        if (chance < M3Board.Main.bossSpawnZombieAttackProbabilities[i]) {
	        	reward = (HordeSpawnTile.ZombieType)i;
	        	break;
	        }
	        else
	        	chance -= M3Board.Main.bossSpawnZombieAttackProbabilities[i];
        }
		
		Type = SlotType.Conflict;
		ConflictType = ConflictSlotType.Zombie;
		ZombieType = reward;
	}
	
	public void SetZombieCourse()
	{
		// Direction shuffle time
		mDirectionDuration = UnityEngine.Random.Range(2, 5);
		
		// Randomize direction, but not the one we already have
		HordeSpawnTile.Direction direction;
		do {
			direction = (HordeSpawnTile.Direction)UnityEngine.Random.Range(0, 4);
		} while (mDirection == direction);
		Direction = direction;
	}
	 
	void CheckStatus()
	{
		// Stunned
		if (Type == SlotType.Conflict && ConflictType == ConflictSlotType.Zombie && ZombieType == HordeSpawnTile.ZombieType.Armored && Immune == 0) {
			PlayAnimation(ZOMBIE_ARMORED_STUNNED);
			SlotMobStatus = MobStatus.Stunned;
			AudioController.Main.PlaySound("stun");
		}
	}
	
	void SetupVaultSlot()
	{
		mSprite.enabled = true;
		vaultHit = 0;
		
		PlayAnimation(VAULT);
		mSprite.color = GetActualVaultColor(); // Unlike boards, vaults do not cycle colors
	}
	 
	public Color GetActualVaultColor()
	{
		// Gold color
		if (vaultColor == BasicSlotType.Ammo)
			return Color.yellow;
		// Magenta color
		else if (vaultColor == BasicSlotType.Armor)
			return Color.magenta;
		// White color
		else if (vaultColor == BasicSlotType.Food)
			return Color.white;
		// Red color
		else if (vaultColor == BasicSlotType.Gas)
			return Color.red;
		// Blue color
		else if (vaultColor == BasicSlotType.Water)
			return new Color(0, 0.75f, 1);
		// Green color
		else if (vaultColor == BasicSlotType.Wood)
			return Color.green;
		
		return Color.white;
	}
	
	public void SetDetonationType(SpecialSlotType type)
	{
		if (!mDetonationTypeLocked) { // Only allow to set detonation type once (what in the world is this for again?)
			DetonationType = type;
			mDetonationTypeLocked = true;
		}
	}
	
	public int FireZombieAge {
		get { return fireZombieAge; }
		set { fireZombieAge = value; setupSlot = true; } // Need to animate the age something
	}
	
	// Randomize the basic slot type
	public void RandomizeBasicSlot()
	{
		if (LockBasicType)
			return;
		
		if (!M3Board.Main.BonusCascading) {
			basicType = M3Board.Main.availableSlotType[UnityEngine.Random.Range(0, M3Board.Main.availableSlotType.size)];
		}
		else {
			int index = UnityEngine.Random.Range(0, M3Board.Main.BonusCascadingMask.size);
			basicType = M3Board.Main.BonusCascadingMask[index];
			M3Board.Main.BonusCascadingMask.RemoveAt(index);
		}

		setupSlot = true;
	}
	
	// Randomize the basic slot type (weighed). typeWeights.size == availableSlotType.size
	public void RandomizeBasicSlot(float[] typeWeights)
	{
		if (LockBasicType)
			return;
		
		// Random number
		float r = UnityEngine.Random.Range(0.0f, 1.0f);
		
		// Find the one that is in range
		for (int i = 0, size = M3Board.Main.availableSlotType.size; i < size; i++) {
			if (r < typeWeights[i]) {
				basicType = M3Board.Main.availableSlotType[i];
				break;
			} else {
				r -= typeWeights[i];
			}
		}
		
		// We did not check if the current setup is the same as before
		setupSlot = true;
	}

	/* Other functions */
	public static M3Slot Create(GameObject parent)
	{
		return NGUITools.AddChild(parent, Resources.Load("M3Slot") as GameObject).GetComponent<M3Slot>();
	}
	
	public static M3Slot GetSlotFromCollider(Collider c)
	{
		return c.GetComponent<M3Slot>();
	}
	
	// Deactive, optional delay
	public void Deactivate(float delay = 0)
	{
		if (delay == 0)
			Active = false;
		else
			StartCoroutine(DelayedDeactivate(delay));
	}
	
	IEnumerator DelayedDeactivate(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		Active = false;
	}

	// Reset and disable an existing tween
	public void StopTween<T>() where T : UITweener
	{
		T tween = gameObject.GetComponent<T>();
		
		if (tween != null && tween.enabled) {
			// Revert
			if (tween.direction != AnimationOrTween.Direction.Forward)
				tween.Toggle();
			
			// Reset
			tween.Reset();
			
			tween.enabled = false;
		}
	}

	// Animate
	public void PlayAnimation(string animationName, string animationController = "SlotAnimations")
	{
		if (mAEAnimator != null)
			mAEAnimator.Active = false;
		
		// Let the update loop take care of setting the desired animation
		mCurrentAnimationController = animationController;
		mCurrentAnimation = Animator.StringToHash(animationName);
		mDidSetAnimation = false;
	}
	
	// Animate boss with 2 frames animation (Idle and Attack)
	public void PlayBossAnimation(string animationName, string transitionAnimationName = "", float xOffset = 0.5f, float yOffset = 0.5f, float scale = 1.0f)
	{
		// Turn off sprite animator
		mCurrentAnimation = Animator.StringToHash("Empty");
		mDidSetAnimation = false;
		
		// Turn on AE animator
		mAEAnimator.Active = true;
		
		// Setup offset and scale
		mAEAnimator.XOffset = xOffset;
		mAEAnimator.YOffset = yOffset;
		mAEAnimator.Scale = scale;
		
		// Play animation
		if (string.IsNullOrEmpty(transitionAnimationName)) {
			mAEAnimator.Play(animationName, true, "BoardElements");
		}
		// Transition animation
		else {
			mAEAnimator.Play(animationName, delegate() {
					// If we're still active and playing an animation (i.e. our animator is turned on)
					if (Active)
						PlayBossAnimation(transitionAnimationName, string.Empty, xOffset, yOffset, scale);
				}, "BoardElements");
		}
	}
	
	// Convenience method to get animation controller
	public static RuntimeAnimatorController GetAnimationController(string animationControllerName)
	{
		return Resources.Load("Animations/" + animationControllerName) as RuntimeAnimatorController;
	}
}
