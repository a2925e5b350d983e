/*
 * Wraps a child AfterEffectAnimation so callers can play, loop or freeze named animations loaded
 * from Resources. Awake creates that child when none is assigned and sets default display values.
 * Update then pushes any changed Speed, Color, pivot, Opacity or Scale onto the child every frame.
 * Each play or freeze call loads the data first, then sets frame and loop state, then reapplies
 * layers to the children.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AEAnimator : MonoBehaviour
{
	[SerializeField] 
	private AfterEffectAnimation ae;

	bool hasTransition = false;
	string transitionAnimationName;
	bool transitionLoop;
	string transitionSortingLayerName;

	private void Awake()
	{
		// Runs only when nothing was serialized; the new child gets an identity transform and this
		// object's layer, so it renders in place.
		if (ae == null) {
			GameObject go = new GameObject();
			go.name = "AfterEffectAnimation";
			go.transform.SetParent(transform);
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			go.layer = gameObject.layer;
			ae = go.AddComponent<AfterEffectAnimation>();
			ae.PlayOnStart = false;
		}
		// Update copies these onto the animation on the first frame where they differ, so they act
		// as initial values.
		Speed = 1;
		Color = UnityEngine.Color.white;
		XOffset = .5f;
		YOffset = .5f;
		Opacity = 1;
		Scale = 1;
	}

	private void Update()
	{
		if (ae != null) {
			if (ae.timeScale != Speed) {
				ae.timeScale = Speed;
			}
			if (ae.MaterialColor != Color) {
				ae.MaterialColor = Color;
				ae.UpdateColor();
			}
			if (ae.pivotCenterX != XOffset || ae.pivotCenterY != YOffset) {
				ae.pivotCenterX = XOffset;
				ae.pivotCenterY = YOffset;
				ae.OnPivotPositionChnage();
			}
			if (ae.opacity != Opacity) {
				ae.opacity = Opacity;
				ae.OnEditorFrameChange();
			}
			// Only x and y are compared, and z is forced to 1 on each write: Scale 2 gives
			// (2,2,1).
			if (ae.transform.localScale.x != Scale || ae.transform.localScale.y != Scale) {
				ae.transform.localScale = new Vector3(Scale, Scale, 1);
			}
		}
	}

	public void Play(string animationName, bool loop = true, string sortingLayerName = "Default")
	{
		if (ae == null)
			return;
		LoadAnimation(animationName);
		ae.Loop = loop;
		ae.GoToAndPlay(0);
		SetLayers(sortingLayerName);
	}

	public void Play(string animationName, System.Action onComplete, string sortingLayerName = "Default")
	{
		if (ae == null)
			return;
		LoadAnimation(animationName);
		ae.Loop = false;
		ae.GoToAndPlay(0);
		SetLayers(sortingLayerName);
		// Set after LoadAnimation, which resets the callback to an empty action.
		ae.OnAnimationComplete = onComplete;
	}

	public void SetToFirstFrame(string animationName, string sortingLayerName = "Default")
	{
		if (ae == null)
			return;
		LoadAnimation(animationName);
		ae.GoToAndStop(0);
		SetLayers(sortingLayerName);
	}

	public void SetToLastFrame(string animationName, string sortingLayerName = "Default")
	{
		if (ae == null)
			return;
		LoadAnimation(animationName);
		ae.GoToAndStop(ae.lastFrame);
		SetLayers(sortingLayerName);
	}

	public void CacheAnimation(string animationName)
	{
		ae.CacheAnimationData(Resources.Load<TextAsset>(animationName));
	}

	private void LoadAnimation(string animationName)
	{
		ae.dataFile = Resources.Load<TextAsset>(animationName);
		ae.spriteDataFile = Resources.Load<AESpriteData>(animationName);
		ae.OnAnimationDataChange();
		// Clears any earlier callback, so looping or frozen plays never fire a stale one.
		ae.OnAnimationComplete = () => {
		};
	}

	private void SetLayers(string sortingLayerName)
	{
		// This call skips inactive children, and the root is excluded.
		foreach (Transform child in GetComponentsInChildren<Transform>()) {
			if (child == transform)
				continue;
			child.gameObject.layer = gameObject.layer;
			var sr = child.GetComponent<SpriteRenderer>();
			if (sr != null)
				sr.sortingLayerName = sortingLayerName;
		}
	}

	public bool IsPlaying {
		get { return ae.isPlaying; }
	}

	public bool Active {
		// With no animation child it reports active, and setting does nothing.
		get { return ae != null ? NGUITools.GetActive(ae.gameObject) : true; }
		set {
			if (ae != null)
				NGUITools.SetActive(ae.gameObject, value);
		}
	}

	public float Speed {
		get;
		set;
	}

	public Color Color {
		get;
		set;
	}

	public float XOffset {
		get;
		set;
	}

	public float YOffset {
		get;
		set;
	}

	public float Opacity {
		get;
		set;
	}

	public float Scale {
		get;
		set;
	}

}
