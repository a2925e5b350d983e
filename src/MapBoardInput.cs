using UnityEngine;

public class MapBoardInput : MonoBehaviour
{
	private const float EDGE_THRESHOLD = 0.5f;															// the percentage of map passed dictates if you snapback or not
	private const float EDGE_SNAPBACK_MIN = 0.2f;														// the minimum velosity to reverse
	private const float EDGE_SNAPBACK_INITIAL = 0.5f;													// the initial reverse velosity
	public const float NODE_DRAG_THRESHOLD = 20f;														// amount of drag required to counter a level tap
	
	private static MapBoardInput mTouchPanel = null;													// the singleton instance
	
	public float topLimit;																				// the pixel distance further from camera view board is allowed to move up
	public float leftLimit;																				// the pixel distance further from camera view board is allowed to move right
	public float bottomLimit;																			// the pixel distance from camera view board is allowed to move down
	public float rightLimit;																			// the pixel distance further from camera view board is allowed to move left
	public Collider boardCollider;																		// the collider associate with the scrolling board
	public Collider[] interactiveColliders;																// the map nodes
	public float tapDuration = 0.25f;																	// the length of time determaining a tap touch, from finger down to finger up
	public float minimumScale = 0.25f;																	// the smallest zoom factor of the scrolling board
	public float maximumScale = 1.5f;																	// the largest zoom factor of the scrolling board
	public WorldMap worldMap;																			// the child content for the scrolling board
	private BetterList<FingerGestures.Finger> mFingerList;												// an array of the touching fingers, to ensure only one can drive the touch
	private bool mIsPinching;																			// should we be zooming
	private float mInitialScale;																		// the starting zoom value
	private float mInitialPinchDistance;																// the starting finger distance for zooming
	private TweenPosition positionTweener;																// manages recentering the board if it falls off screen
	private TweenScale scaleTweener;																	// manages zooming in and out the board
	private bool mTouchingMap;
	private bool mDisableTouch;
	private float mScreenHeightFactor = 960f / Screen.height;
	private float mAdjustedScreenWidth = (float)Screen.width / (float)Screen.height * 960f;
	private Vector2 residualVelocity = new Vector2(0f, 0f);
	private Vector2 oppositeVelocity = new Vector2(0f, 0f);
	
	private float mMapDragDistance;

	public static MapBoardInput TouchPanel
	{
		get {
			return mTouchPanel;
		}
	}

	/*** Unity Routines ***/
	
	public bool DisableTouch {
		get {
			return mDisableTouch;
		}
		set {
			mDisableTouch = value;
		}
	}
	
	public float MapDragDistance
	{
		get
		{ 
			return mMapDragDistance;
		}
		set
		{
			mMapDragDistance = value;
		}
	}
	
	private void Awake()
	{
		mTouchPanel = this;
	}
	
	// Use this for initialization
	void Start()
	{
		mFingerList = new BetterList<FingerGestures.Finger> ();
		
		positionTweener = gameObject.AddComponent<TweenPosition> ();
		positionTweener.enabled = false;
		positionTweener.duration = 0.25f;
		positionTweener.method = UITweener.Method.EaseInOut;
		
		scaleTweener = gameObject.AddComponent<TweenScale> ();
		scaleTweener.enabled = false;
		scaleTweener.duration = 0.25f;
		scaleTweener.method = UITweener.Method.EaseInOut;
	}

	// Update is called once per frame
	void Update()
	{
		if (DisableTouch)
			return;
		
		if ( mFingerList.size > 0 )
		{
			Vector2 delta = new Vector2(0,0);
			
			for ( int i = 0; i < mFingerList.size; ++i )
			{
				FingerGestures.Finger finger = mFingerList[i];
								
				if(finger.StartPosition != finger.Position)
				{
					delta += finger.DeltaPosition;
				}
			}
			delta /= mFingerList.size;
			
			delta *= mScreenHeightFactor;
			
			residualVelocity = delta;
			oppositeVelocity = new Vector2(0f, 0f);
			
			if(!worldMap.HardEdge(EDGE_THRESHOLD))
			{
				Vector3 newPosition = worldMap.transform.localPosition + new Vector3( delta.x, 0f, 0f );
				worldMap.transform.localPosition = Translate(newPosition);
				mMapDragDistance += Mathf.Abs(delta.x);
			}
		}
		else // not touching
		{
			residualVelocity = new Vector2(residualVelocity.x * 0.6f, residualVelocity.y * 0.6f);
			if(worldMap.ShouldEdgeBounce() != 0) // check if we're past the edges
			{
				if(oppositeVelocity.x < EDGE_SNAPBACK_MIN)
				{
					oppositeVelocity = new Vector2(EDGE_SNAPBACK_INITIAL, 0f);
				}
				
				residualVelocity = new Vector2(residualVelocity.x * 0.5f, residualVelocity.y * 0.5f);
				oppositeVelocity = new Vector2(oppositeVelocity.x * 1.3f, oppositeVelocity.y * 1.3f);
			}
			
			Vector3 newPosition = new Vector3(0f, 0f, 0f);
			
			if(worldMap.ShouldEdgeBounce() < 0)
			{
				newPosition = worldMap.transform.localPosition + new Vector3( residualVelocity.x, 0f, 0f) - new Vector3( oppositeVelocity.x, 0f, 0f );
				
				if(worldMap.ShouldEdgeBounce(newPosition) == 0) // sweet spot
				{
					newPosition = worldMap.SnapScreenPosition();
					residualVelocity = new Vector2(0f, 0f);
					oppositeVelocity = new Vector2(0f, 0f);
				}
			}
			else if(worldMap.ShouldEdgeBounce() > 0)
			{
				newPosition = worldMap.transform.localPosition + new Vector3( residualVelocity.x, 0f, 0f) + new Vector3( oppositeVelocity.x, 0f, 0f );
				
				if(worldMap.ShouldEdgeBounce(newPosition) == 0) // sweet spot
				{
					newPosition = worldMap.SnapScreenPosition();
					residualVelocity = new Vector2(0f, 0f);
					oppositeVelocity = new Vector2(0f, 0f);
				}
			}
			else
			{
				newPosition = worldMap.transform.localPosition + new Vector3( residualVelocity.x, 0f, 0f);
			}
			
			
			worldMap.transform.localPosition = Translate(newPosition);
		}
	}
	
	// updates that need to happen after the movement phase
	void LateUpdate()
	{
		if (releaseDragDistance)
		{
			mMapDragDistance = 0f;
			releaseDragDistance = false;
		}
	}
	private bool releaseDragDistance = false;
	
	void OnFingerDown(FingerDownEvent e) 
	{
		if(CheckTouch(e.Finger.Position))
		{
			mFingerList.Add (e.Finger);
			mTouchingMap = true;
		}
		else
		{
			mTouchingMap = false;
		}
	}
	
	void OnFingerUp(FingerUpEvent e) 
	{
		for( int i = 0; i < mFingerList.size && i < 2; ++i )	// end the pinching, if it is in progress
		{
			if( mFingerList[i] == e.Finger)
				mIsPinching = false;
		}
		
		mFingerList.Remove (e.Finger);
		releaseDragDistance = true;
	}
		
	void OnFingerMove(FingerMotionEvent e) 
	{
		Vector2 dragDistance = GetDragDistance(e.Finger.StartPosition, e.Finger.Position);
	}
	
	Vector2 GetDragDirection(Vector2 startPosition, Vector2 endPosition)
	{
		Vector2 delta = endPosition - startPosition;
		return Vector2.right * delta.x / Mathf.Abs(delta.x);
	}

	Vector2 GetDragDistance(Vector2 startPosition, Vector2 endPosition)
	{
		return endPosition - startPosition;
	}
	
	void OnTap(TapGesture gesture)
	{
		if (mTouchingMap) {
			Ray ray = Camera.main.ScreenPointToRay(gesture.Position);
			RaycastHit hit;
	        if (Physics.Raycast(ray, out hit))
	        {
			}
		}
	}
		
	bool CheckTouch(Vector2 fingerPos)
	{
		Ray ray = Camera.main.ScreenPointToRay(fingerPos);
		RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            return CheckHitAgainstBoard(hit);
        }
		return false;
	}
	
	bool CheckHitAgainstBoard(RaycastHit hit)
	{
		return (hit.collider == boardCollider);
	}

	Vector3 Translate (Vector3 position)
	{
		return ClampPosition(position);
	}
	
	Vector3 ClampPosition(Vector3 position)
	{
		Vector3 size;
		
		if ( scaleTweener.enabled ) {
			size = boardCollider.transform.localScale * scaleTweener.to.x;
		}
		else {
			size = boardCollider.transform.localScale * transform.localScale.x;
		}

		float minX = -size.x* 0.5f + mAdjustedScreenWidth * 0.5f - rightLimit;
		float maxX = size.x * 0.5f - mAdjustedScreenWidth * 0.5f + leftLimit;
		float minY = -size.y * 0.5f + 480f - topLimit;
		float maxY = size.y * 0.5f - 480f + bottomLimit;

		position.x = Mathf.Clamp(position.x, minX, maxX);
		position.y = Mathf.Clamp(position.y, minY, maxY);

		return position;
	}
	
	void TweenTranslation (Vector3 position, bool ignoreClamp = false)
	{
		if (!ignoreClamp)
		{
			position = ClampPosition (position);
		}
		positionTweener.from = transform.localPosition;
		positionTweener.to = position;
		positionTweener.Reset ();
		positionTweener.enabled = true;
	}
	
	public void Focus (Vector3 position, bool ignoreClamp = false)
	{
		Vector3 newPosition = new Vector3(-position.x * transform.localScale.x, -position.y * transform.localScale.y, transform.localPosition.z);
		TweenTranslation (newPosition, ignoreClamp);
	}
	
	Vector3 CalculateSlotPosition(GameObject slotObject)
	{
		return new Vector3(slotObject.transform.localPosition.x, slotObject.transform.localPosition.y, slotObject.transform.localPosition.z);
	}
}
