/*
 * Removes its own GameObject 1.1 seconds after Start, using DestroyImmediate rather than Destroy.
 */
using UnityEngine;
using System.Collections;

public class ScoreText : MonoBehaviour {
		
	void Start ()
	{
		StartCoroutine(DelayedDestroy());
	}

	IEnumerator DelayedDestroy ( )
	{
		yield return new WaitForSeconds(1.1f);
		DestroyImmediate(this.gameObject);
	}

}
