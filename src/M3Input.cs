using UnityEngine;

/// <summary>
/// Receives input events from FingerGestures and broadcasts M3 logic events.
/// </summary>
[ExecuteInEditMode]
public class M3Input : MonoBehaviour
{
    public GameObject eventReceiver;

    [SerializeField]
    string startInputCallback = "OnStartInput";
    [SerializeField]
    string slotInputCallback = "OnSlotInput";
    [SerializeField]
    string clickInputCallback = "OnClickInput";

	private M3Slot mTouchStartSlot;
	[SerializeField]
	private float minimumDragDistance = 50.0f;

	public bool inputEnabled = true;

	private static M3Input main = null;

	void Awake()
	{
		main = this;
	}

	void Start()
	{
		ScreenRaycaster screenRaycaster = GetComponent<ScreenRaycaster>();
		if (screenRaycaster != null)
		{
			// FingerGestures defaults to using MainCamera tag, which we don't use
			screenRaycaster.Cameras = new Camera[1];
			screenRaycaster.Cameras[0] = M3Camera.Main.camera;
		}
	}

	void OnDestroy()
	{
		if (main == this)
		{
			main = null;
		}
	}

	public static M3Input Main
	{
		get { return main; }
	}

	public static M3Input Create(GameObject parent)
	{
		// remove the existing object, if any
		if (main != null)
		{
			NGUITools.Destroy(main.gameObject);
		}

		// add the input object
		return NGUITools.AddChild(parent, Resources.Load("M3Input") as GameObject).GetComponent<M3Input>();
	}

	Vector2 GetDragDirection(Vector2 startPosition, Vector2 endPosition)
	{
		Vector2 difference = endPosition - startPosition;

		if (Mathf.Abs(difference.x) > Mathf.Abs(difference.y))
		{
			return Vector2.right * difference.x / Mathf.Abs(difference.x);
		}

		return Vector2.up * difference.y / Mathf.Abs(difference.y);
	}

	private void TriggerStartInputCallback()
	{
		if (eventReceiver != null)
		{
			eventReceiver.SendMessage(startInputCallback, mTouchStartSlot);
		}
	}


	private void TriggerSlotInputCallback(M3Slot targetSlot, Vector2 inputDirection)
	{
		if (eventReceiver != null)
		{
			M3InputInfo info = new M3InputInfo();
			info.targetSlot = targetSlot;
			info.inputDirection = inputDirection;

			eventReceiver.SendMessage(slotInputCallback, info);
		}
	}

	/// <summary>
	/// Event received from FingerGestures when a finger is down.
	/// </summary>
	/// <param name="e">Data about the event.</param>
	void OnDetectFingerDown(FingerDownEvent e)
	{
		if (!inputEnabled)
		{
			return;
		}

		if (e.Hit.collider != null && mTouchStartSlot == null)
		{
			mTouchStartSlot = M3Slot.GetSlotFromCollider(e.Hit.collider);
			TriggerStartInputCallback();
		}
	}

	/// <summary>
	/// Event received from FingerGestures while a finger moves.
	/// </summary>
	/// <param name="e">Data about the event.</param>
	void OnDetectFingerMove(FingerMotionEvent e)
	{
		if (!inputEnabled)
		{
			return;
		}

		if (mTouchStartSlot != null && e.Finger.DistanceFromStart > minimumDragDistance)
		{
			// generate our drag direction
			Vector2 dragDirection = GetDragDirection(e.Finger.StartPosition, e.Finger.Position);

			// trigger the callback
			TriggerSlotInputCallback(mTouchStartSlot, dragDirection);

			// prevent this from triggering multiple times by freeing up the slot
			mTouchStartSlot = null;
		}
	}

	/// <summary>
	/// Event received from FingerGestures when a finger is up.
	/// </summary>
	/// <param name="e">Data about the event.</param>
	void OnDetectFingerUp(FingerUpEvent e)
	{
		// free the start slot when the finger is up; allows a new drag
		mTouchStartSlot = null;
	}

	/// <summary>
	/// Simple structure that contains information about M3 player inputs.
	/// </summary>
	public class M3InputInfo
	{
		public M3Slot targetSlot;
		public Vector2 inputDirection;

		public M3InputInfo()
		{ 
		}

		public M3InputInfo(M3Slot slot, Vector2 direction)
		{
			targetSlot = slot;
			inputDirection = direction;
		}
	}
}
