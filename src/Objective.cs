/*
 * Shows one puzzle goal as an icon and a progress label. LoadModel stores the PuzzleObjective and
 * sets both. Score changes made through the Score property or SetScore clamp at the goal, mark the
 * goal complete and refresh the label. The label turns green on completion unless it sits under a
 * ResultsPanel. The icon is picked by goal type, and boss goals play an AEAnimator animation
 * chosen from the bosses on the board.
 */
using UnityEngine;

public class Objective : MonoBehaviour
{
	public enum Type { Gem, Score, Kill, Ingredient, Survive, Clear, Cache, Boss, Fire };
	public enum ClearType { Slime, Brick, Fence, Crate, Vault };
	
	public SpriteRenderer sprite;
	public Animator animator;
	public AEAnimator aeAnimator;
	public UILabel label;
	
	private PuzzleObjective objective;
	private int mScore = 0;
	private bool mCompleted = false;
	
	public Sprite ammoSprite, foodSprite, gasSprite, armorSprite, waterSprite, woodSprite, survivorSprite, starSprite, brushSprite, cacheSprite, zombieSprite,
		fireSprite, brickSprite, fenceSprite, crateSprite, vaultSprite, iceSprite;
	
	/// <summary>
	/// Each read loads the sprite from Resources again; nothing is cached here.
	/// </summary>
	public Sprite BossSprite { get { return Resources.Load<Sprite>("Art/boss_zombie0"); } }
	public Sprite MiniBossSprite { get { return Resources.Load<Sprite>("Art/miniboss_idle0"); } }
	public Sprite FireBossSprite { get { return Resources.Load<Sprite>("Art/wound zombie_0"); } }
	
	void Start()
	{
		// Start can run before LoadModel; UpdateLabel returns early while no objective is set.
		UpdateLabel(false);
	}
	
	public void LoadModel(PuzzleObjective objective)
	{
		this.objective = objective;
		UpdateLabel(false);
		UpdateSprite();
	}
	
	public void Reset()
	{
		// Score is only assigned when an objective is present, because its setter reads
		// objective.goal.
		if ( objective != null )
			Score = 0;
		
		mCompleted = false;
		
		if ( gameObject.GetComponentInParent<ResultsPanel>() == null )
			label.color = Color.white;
	}
	
	public int Score
	{
		get { return mScore; }
		set
		{
			// The label pulses only on an increase: 2 to 3 pulses, 3 to 0 does not. With a goal of
			// 5, a value of 7 stores 5 and marks the goal completed.
			bool pulse = mScore < value;
				
			mScore = value;
			
			if ( mScore >= objective.goal )
			{
				mScore = objective.goal;
				mCompleted = true;
			}
			
			UpdateLabel(pulse);
		}
	}
	
	/// <summary>
	/// Uses the same clamping as the Score setter, but the caller chooses whether the label pulses.
	/// </summary>
	public void SetScore( int value, bool pulse = true )
	{
		mScore = value;
		
		if ( mScore >= objective.goal )
		{
			mScore = objective.goal;
			mCompleted = true;
		}
		
		UpdateLabel(pulse);
	}
	
	public bool Completed { get { return mCompleted; } }
	
	private void UpdateLabel( bool pulse = true )
	{
		if ( objective == null )
			return;
		
		if ( mScore >= objective.goal )
		{
			mCompleted = true;
			
			// Under a ResultsPanel the label keeps its color; elsewhere green marks a finished
			// goal, and Reset turns it white again.
			if ( gameObject.GetComponentInParent<ResultsPanel>() == null )
				label.color = Color.green;
		}
		
		// Survive goals count down, so a goal of 10 with a score of 3 reads "7 turns to go".
		// Clear-all fire or ice goals show fixed text, and all others show score over goal, such
		// as 3/5.
		if ( objective.type == PuzzleObjective.Type.Survive )
			label.text = (objective.goal - mScore).ToString() + " turns to go";
		else if ( objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Fire && objective.clearAll == true )
			label.text = "All fire!";
		else if ( objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Ice && objective.clearAll == true )
			label.text = "All ice!";
		else
			label.text = mScore + "/" + objective.goal;
		
		if ( pulse )
			TweenPulse.Begin(label.gameObject, 0.2f, 2);
	}
	
	private void UpdateSprite()
	{
		sprite.enabled = true;
		// Each call resets to the slot animator controller with the AE animator off, so an earlier
		// boss icon does not linger.
		animator.runtimeAnimatorController = M3Slot.GetAnimationController("SlotAnimations");
		aeAnimator.Active = false;
		
		if ( objective.type == PuzzleObjective.Type.Gem )
			animator.Play(objective.gemType.ToString().ToLower());
		else if ( objective.type == PuzzleObjective.Type.Ingredient )
			animator.Play("survivor");
		else if ( objective.type == PuzzleObjective.Type.Kill )
			animator.Play("zombie_limper");
		else if ( objective.type == PuzzleObjective.Type.Score )
			animator.Play("star_small");
		else if ( objective.type == PuzzleObjective.Type.Clear )
		{
			if ( objective.clearType == PuzzleObjective.ClearType.Slime )
				animator.Play("brush_1");
			else if ( objective.clearType == PuzzleObjective.ClearType.Brick )
				animator.Play("debris");
			else if ( objective.clearType == PuzzleObjective.ClearType.Fence )
				animator.Play("fence");
			else if ( objective.clearType == PuzzleObjective.ClearType.Crate )
				animator.Play("crate_pristine");
			else if ( objective.clearType == PuzzleObjective.ClearType.Vault )
				animator.Play("vault");
			else if ( objective.clearType == PuzzleObjective.ClearType.Fire )
				animator.Play("fire");
			else if ( objective.clearType == PuzzleObjective.ClearType.Ice )
				animator.Play("frost");
		}
		else if ( objective.type == PuzzleObjective.Type.Cache )
			animator.Play("cache");
		else if ( objective.type == PuzzleObjective.Type.Boss )
		{
			bool bossOrc = false, bossIce = false, bossDrake = false;
			
			// Scans every board slot for boss parts to choose the boss art. When several bosses
			// exist, orc wins over drake and drake over ice; with none found, the orc is shown.
			foreach( M3Slot slot in M3Board.Main.Slots )
			{
				if ( slot.IsBoss == true )
				{
					if ( slot.AssociatedBossSlot.BossType == M3Slot.BossEnemyType.Tank )
						bossOrc = true;
					else if ( slot.AssociatedBossSlot.BossType == M3Slot.BossEnemyType.Icy )
						bossIce = true;
					else if ( slot.AssociatedBossSlot.BossType == M3Slot.BossEnemyType.Drake )
						bossDrake = true;
				}
			}
			
			if ( bossOrc == true )
			{
				sprite.enabled = false;
				animator.Play("Empty");
				
				aeAnimator.Active = true;
				aeAnimator.Play("Orc Boss", true, "BoardElements");
				// Orc art plays at quarter scale and the dragons at half scale.
				aeAnimator.Scale = 0.25f;
			}
			else if ( bossDrake == true )
			{
				sprite.enabled = false;
				animator.Play("Empty");
				
				aeAnimator.Active = true;
				aeAnimator.Play("Fire Dragon Idle", true, "BoardElements");
				aeAnimator.Scale = 0.5f;
			}
			else if ( bossIce == true )
			{
				sprite.enabled = false;
				animator.Play("Empty");
				
				aeAnimator.Active = true;
				aeAnimator.Play("Ice Dragon Idle", true, "BoardElements");
				aeAnimator.Scale = 0.5f;
			} else // Fallback
			{
				sprite.enabled = false;
				animator.Play("Empty");
				
				aeAnimator.Active = true;
				aeAnimator.Play("Orc Boss", true, "BoardElements");
				aeAnimator.Scale = 0.25f;
			}
		}
	}
}
