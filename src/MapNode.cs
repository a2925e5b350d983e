/*
 * Base for map level nodes. At play time each node spawns its animated node prefab. When its
 * configure flag is set, MapNodemap's Awake being one source, it works out a state from save data
 * on the next Update and plays the matching sprite or unlock animation. Level data comes from the
 * package of the nearest parent MapPage. Taps go through OnTapLocation, which ignores them after a
 * drag and records the current map before the subclass's HandleTap runs; the automatic tap after
 * an unlock animation follows the same path.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public abstract class MapNode : MonoBehaviour
{
	public enum NodeState
	{
		Locked,		// no prereq
		Available,	// has stars, no gate
		Cleared,
		Gated		// has stars, has gate
	}

	public Animator			animator;
	public string			testAnimation;
	public bool				configure;
	public int				levelID;
	/// <summary>
	/// IDs of levels of which any one being cleared (score above 0) makes this node reachable; an
	/// empty array or a leading 0 means always reachable.
	/// </summary>
	public int[]			levelPrerequisites;
	protected NodeState		nodeState;
	
	public PuzzleData LevelData
	{
		get {
			// Looks up the parent MapPage on every access, so a node must sit under a MapPage.
			return GetComponentInParent<MapPage>().package.GetLevelData(levelID);
		}
	}
	
	public PuzzleData PrerequisiteLevelData(int index)
	{
		return GetComponentInParent<MapPage>().package.GetLevelData(levelPrerequisites[index]);
	}

	protected abstract void HandleTap();

	protected virtual void Awake()
	{
		if (Application.isPlaying)
		{
			// add the node sprite and animation
			GameObject node = NGUITools.AddChild( gameObject, Resources.Load<GameObject>( "UI/LevelNode/Node" ), true );
			animator = node.GetComponentInChildren<Animator>();
			// Routes the prefab's button message to this node's GameObject.
			animator.GetComponent<UIButtonMessage>().target = gameObject;
		}
	}
	
	void Update()
	{
		if (configure)
		{
			configure = false;
			Configure();
		}
	}
	
	public NodeState State
	{
		get {
			return nodeState;
		}
	}
	
	public int MapID
	{
		get {
			// Expects the MapPage exactly three levels up and returns 0 when that object has none.
			MapPage mapPage = transform.parent.parent.parent.GetComponent<MapPage>();
			if (mapPage != null)
			{
				return mapPage.mapID;
			}
			return 0;
		}
	}
	
	protected IEnumerator PlayAnimation( string anim, float delay )
	{
		yield return new WaitForSeconds( delay );
		
		// play the animation
		animator.Play( anim );
		
		// tap the open levels
		if (anim == "Node_BlackRed" || anim == "Node_Gate")
		{
			// Only the unlock animations (red or gate) auto-tap the node. After 0.75 s they tap
			// it, re-enable map touch and clear LastLevelPlayed.
			AudioController.Main.PlaySound( "node_shine" );
			
			yield return new WaitForSeconds(0.75f);
			OnTapLocation();
			MapBoardInput.TouchPanel.DisableTouch = false;
            SingletonMonoBehaviour<SceneManager>.Instance.LastLevelPlayed = -1;
		}
	}
	
	protected void SetSprite( bool hasGate )
	{
		switch( nodeState )
		{
			// Available with a gate plays the gate break, with a crate sound 0.3 s later. Locked
			// falls to the default case, showing a gate or a black node.
			case NodeState.Available:
				// animate a locked node to unlocked
				if ( hasGate )
				{
					animator.Play( "Node_GateBreak" );
					StartCoroutine( PlayGateBreakSound() );
				}
				else
					animator.Play ("Node_Red" );
				break;
			case NodeState.Cleared:
				// animate an unlocked node to finished
				animator.Play ("Node_Green" );
				break;
			case NodeState.Gated:
				// animate the open gate
				animator.Play( "Node_Gate" );
				break;
			default:
				// show the node
 				animator.Play( hasGate ? "Node_Gate" : "Node_Black" );
				break;
		}
	}
	
	IEnumerator PlayGateBreakSound()
	{
		yield return new WaitForSeconds( 0.3f );
		AudioController.Main.PlaySound( "crate" );
	}

	protected virtual void OnTapLocation()
	{
		// A drag of NODE_DRAG_THRESHOLD (20) or more since the finger went down cancels the tap.
		if (MapBoardInput.TouchPanel.MapDragDistance >= MapBoardInput.NODE_DRAG_THRESHOLD)
			return;

		if(nodeState != NodeState.Locked && SingletonMonoBehaviour<SceneManager>.Instance.IsCurrentlyMaster)
		{
			SaveData.CurrentMap = NGUITools.FindInParents<MapPage>( gameObject ).mapID;
		}
		
		HandleTap();
	}

	protected virtual void Configure()
	{
		PuzzlePackage package = GetComponentInParent<MapPage>().package;
		bool hasGate = package.HasGateAtLevel(levelID);
		bool isGateOpened = SaveData.GetHighestGate( package ) >= levelID;

		// A closed gate whose star requirement is now met is saved as the highest opened gate and
		// treated as open from here on.
		if( hasGate && !isGateOpened && PuzzleGateData.HasEnoughStars(package, levelID) )
		{
			SaveData.SaveHighestGate( package, levelID );
			isGateOpened = true;
		}
		
		// determine the node state
		if ( levelPrerequisites.Length == 0 || levelPrerequisites[0] == 0) // exit is always available
		{
			// Gated only when the level has a gate that is still closed.
			nodeState = ( hasGate && !isGateOpened ) ? NodeState.Gated : NodeState.Available;
		}
		else	// determine if prerequisites are met
		{
			// One prerequisite that is cleared or has no level data is enough. If none qualifies,
			// nodeState keeps its prior value, which is Locked (0) on a fresh node.
			for ( int i = 0; i < levelPrerequisites.Length; ++i ) // check prerequisites
			{
				// if it is the tutorial prereq, available
				if ( PrerequisiteLevelData( i ) == null || SaveData.GetScore( PrerequisiteLevelData( i ) ) > 0 )
				{
					nodeState = ( hasGate && !isGateOpened ) ? NodeState.Gated : NodeState.Available;
				}
			}
		}
		// check if cleared
		if ( LevelData != null && SaveData.GetScore( LevelData ) > 0 ) {
			// A cleared level overrides any state set above.
			nodeState = NodeState.Cleared;
		}
		
		// play animation if necessary
		if ( SingletonMonoBehaviour<SceneManager>.Instance.LastLevelPlayed == levelID && 
			 LevelData != null &&
			 SingletonMonoBehaviour<SceneManager>.Instance.LastLevelPlayed == GetComponentInParent<WorldMap>().HighestLevelFinished )
		{
			// If LastLevelPlayed is 5 and equals HighestLevelFinished, node 5 plays red-to-green
			// now, and node 6 plays its unlock: the gate at once, or the plain node after 1 s.
			StartCoroutine( PlayAnimation("Node_RedGreen", 0f ) );
		}
		else if ( SingletonMonoBehaviour<SceneManager>.Instance.LastLevelPlayed + 1 == levelID && 
			 LevelData != null &&
			 SingletonMonoBehaviour<SceneManager>.Instance.LastLevelPlayed == GetComponentInParent<WorldMap>().HighestLevelFinished )
		{
			if ( hasGate )
			{
				StartCoroutine( PlayAnimation("Node_Gate", 0f ) );
			}
			else
			{
				StartCoroutine( PlayAnimation("Node_BlackRed", 1f ) );
			}
		}
		else	// static
		{
			// No transition applies, so the sprite is set straight from the state.
			SetSprite( hasGate );
		}
	}
}
