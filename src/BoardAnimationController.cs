/*
 * Keeps a pool of board animations, created as hidden children from the M3BoardAnimation resource,
 * and hands out the first inactive one. If every entry is busy, the pool grows by one. The
 * instance from the last Awake is reachable through Main.
 */
using UnityEngine;

public class BoardAnimationController : MonoBehaviour 
{
	public int initialPoolSize = 10;

	private static BoardAnimationController main = null;

	private BetterList<BoardAnimation> mAnimationPool = new BetterList<BoardAnimation>();

	void Awake() 
	{
		main = this;

		for (int i = 0; i < initialPoolSize; ++i) {
			BoardAnimation animation = NGUITools.AddChild(gameObject, Resources.Load<GameObject>("M3BoardAnimation"), false, false).
				GetComponent<BoardAnimation>();
			mAnimationPool.Add(animation);
			animation.Hide();
		}
	}

	/// <summary>
	/// Returns the animation, so a caller that passes autohide false can end it later.
	/// </summary>
	public BoardAnimation AddAnimation(string prefix, Vector3 location, float delay, bool autohide = true, string animationController = "BoardAnimations", bool isBoss = false)
	{
		for (int i = 0; i < mAnimationPool.size; ++i) {
			if (!NGUITools.GetActive(mAnimationPool[i].gameObject)) {
				mAnimationPool[i].Show(prefix, location, delay, autohide, animationController, isBoss);
				return mAnimationPool[i];
			}
		}

		BoardAnimation newAnimation = NGUITools.AddChild(gameObject, Resources.Load<GameObject>("M3BoardAnimation"), false, false).
			GetComponent<BoardAnimation>();
		// New entries stay in the pool, which never shrinks.
		mAnimationPool.Add(newAnimation);

		newAnimation.Show(prefix, location, delay, autohide, animationController, isBoss);

		return newAnimation;
	}

	public static BoardAnimationController Main
	{
		get
		{
			return main;
		}
	}
}
