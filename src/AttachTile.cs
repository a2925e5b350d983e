/*
 * Gives an overlay sprite on a board slot one of three looks and depths, and for the prison kind
 * marks the slot beneath it as imprisoned. Awake caches the SpriteRenderer and raises a flag. The
 * first Update then loads the sprite and sets depth, and keeps searching for a host slot by local
 * position until one is found. Destruction is reported to the board overlayer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AttachTile : MonoBehaviour
{
	public enum Type
	{
		Brush,
		Prison,
		Ice
	};

	public Type AttachType;

	private M3Slot mHostSlot;
	private GameObject mHostTile;
	private SpriteRenderer mSprite;
	private bool setupSlot = false;
	
	public M3Slot HostSlot
	{
		get
		{
			return mHostSlot;
		}
		set
		{
			mHostSlot = value;
		}
	}

	public GameObject HostTile
	{
		get
		{
			return mHostTile;
		}
		set
		{
			mHostTile = value;
		}
	}

	void Awake()
	{
		if (mSprite == null) {
			mSprite = gameObject.GetComponent<SpriteRenderer>();
		}
		// Setup waits for the first Update, so the AttachType it reads is the one set after Awake.
		setupSlot = true;
	}

	void OnDestroy()
	{
		BoardOverlayer.Main.AttachTileDestroyed(this);
	}

	// Use this for initialization
	void Start ()
	{
		if (AttachType == Type.Brush) {
			// An order of -1 draws the brush beneath sprites left at the default order 0.
			mSprite.sortingOrder = -1;
		}
	}

	public void SetupSlot()
	{
		if (AttachType == Type.Brush) {
			mSprite.sprite = (Sprite)Resources.Load("Art/brush_1", typeof(Sprite));
			// Brush sits at z 0.25, while fence and ice sit at -0.25, on the other side of the
			// slot plane.
			transform.localPosition = new Vector3(transform.localPosition.x,transform.localPosition.y,0.25f);
		}else if (AttachType == Type.Prison) {
			mSprite.sprite = (Sprite)Resources.Load("Art/fence", typeof(Sprite));
			transform.localPosition = new Vector3(transform.localPosition.x,transform.localPosition.y,-0.25f);
		} else if (AttachType == Type.Ice) {
			mSprite.sprite = (Sprite)Resources.Load("Art/ice_tile", typeof(Sprite));
			transform.localPosition = new Vector3(transform.localPosition.x,transform.localPosition.y,-0.25f);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if (setupSlot) {
			setupSlot = false;
			SetupSlot();
		}
		// This retries every frame until a slot is found at this position; the slot is marked once
		// and never looked up again.
		if (AttachType == Type.Prison && mHostSlot == null) {
			M3Slot boardSlot = M3Board.Main.FindSlotAtPosition(transform.localPosition);
			if (boardSlot != null) {
				mHostSlot = boardSlot;
				mHostSlot.AfflictionStatus = M3Slot.Affliction.Imprisoned;
			}
		}
	}

	public override string ToString() {
		return string.Format("[AttachTile: Type={0}, Position={1}]", AttachType, transform.localPosition);
	}
}
