/*
 * Plays one pooled board effect at a position. Normal effects run through a Unity Animator using a
 * controller and state name; boss effects run through an AEAnimator frame sequence. Show resets
 * the transforms, hides the animator child and starts a coroutine. The coroutine waits out the
 * delay, picks the player, places the object and, when autohide is set, waits for the effect to
 * end and deactivates the object. Being inactive is what lets the pool hand the object out again.
 */
using UnityEngine;
using System.Collections;

public class BoardAnimation : MonoBehaviour
{
	public class PackedData
	{
		public string prefix;
		public Vector3 location;
		public float delay;
		public bool autohide;
	}

	public SpriteRenderer sprite;
	public Animator animator;
	public AEAnimator aeAnimator;
	
	private string mPrefix;
		
	public void Show(string prefix, Vector3 location, float delay, bool autohide, string animationController, bool isBoss)
	{
		this.isBoss = isBoss;

		NGUITools.SetActive(gameObject, true);
		// The animator stays hidden until the delay passes, so no leftover frame shows.
		NGUITools.SetActive(animator.gameObject, false);

		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		animator.transform.localRotation = Quaternion.identity;
		animator.transform.localScale = new Vector3(1.2f, 1.2f, 1f);

		StartCoroutine(PlayAnimation(prefix, location, delay, autohide, animationController));
	}

	private bool isBoss;

	private IEnumerator PlayAnimation(string prefix, Vector3 location, float delay, bool autohide, string animationController)
	{
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}

		NGUITools.SetActive(animator.gameObject, true);

		if (isBoss) {
			animator.Play("Empty");

			aeAnimator.Active = true;
			aeAnimator.SetToFirstFrame(prefix, "BoardAnimations");
			aeAnimator.XOffset = 0.5f;
			aeAnimator.YOffset = 0.5f;
		} else {
			animator.runtimeAnimatorController = M3Slot.GetAnimationController(animationController);
			animator.Play(prefix);

			aeAnimator.Active = false;
		}

		mPrefix = prefix;
		transform.localPosition = new Vector3(location.x, location.y, location.z);
		animator.GetComponent<SpriteRenderer>().color = Color.white;

		if (isBoss) {
			// Boss effects hold their first frame for one second before playing.
			yield return new WaitForSeconds(1f);

			aeAnimator.Play(prefix, false, "BoardAnimations");
		}

		if (autohide) {
			yield return StartCoroutine(RunAnimation());
		}
	}
	
	public string Prefix 
	{
		get { return mPrefix; }
	}
	
	public void EndAnimation() {
		if (isBoss) {
			aeAnimator.Active = false;
		} else {
			animator.Play("Empty");
			sprite.sprite = null;
		}

		Hide();
	}
	
	public void Hide() {
		NGUITools.SetActive(gameObject, false);
	}

	private IEnumerator RunAnimation()
	{
		if (isBoss) {
			while (aeAnimator.IsPlaying) {
				yield return new WaitForEndOfFrame();
			}
		} else {
			// First wait for the state to leave Empty, then for it to return, so an effect that
			// has not started yet is not hidden at once.
			while (animator.GetCurrentAnimatorStateInfo(0).IsName("Empty")) {
				yield return new WaitForEndOfFrame();
			}
			while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Empty")) {
				yield return new WaitForEndOfFrame();
			}
		}

		Hide();
	}
}
