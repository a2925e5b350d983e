/*
 * Starts or stops a particle effect under a given object. On the first start it adds the effect
 * from the M3SlotEffect resource. Later calls reuse the first child that carries the component.
 */
using UnityEngine;

[ExecuteInEditMode]
public class M3SlotEffect : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances and set on the first Toggle call; Awake relies on it.
	/// </summary>
	static bool started = false;

	public static void Toggle(GameObject go, bool toggle)
	{
		started = true;
		var original = Resources.Load("M3SlotEffect") as GameObject;

		M3SlotEffect effect = null;
		for (int i=0; i<go.transform.childCount; ++i)
		{
			effect = go.transform.GetChild(i).gameObject.GetComponent<M3SlotEffect>();
			if (effect != null)
				break;
		}
		if (toggle)
		{
			if (effect == null)
				effect = NGUITools.AddChild(go, original, false, false).GetComponent<M3SlotEffect>();
			effect.particleSystem.Play();
		}
		else if (effect != null)
		{
			effect.particleSystem.Stop();
		}
	}
	
	void Awake () {
		// An instance that wakes before any Toggle call destroys itself, for example one already
		// saved in a scene or prefab.
		if (!started)
		{
			NGUITools.Destroy(gameObject);
			return;
		}
		particleSystem.renderer.sortingLayerName = "BoardElements";
		particleSystem.renderer.sortingOrder = 1;
	}
}
