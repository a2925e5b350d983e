/*
 * Rebuilds its children from a list of animation prefabs. It destroys the old children first and
 * scales each new copy's x by width divided by MapPage.MAP_WIDTH.
 */
using UnityEngine;

public class MapAnimationRoot : MonoBehaviour
{
	public void GenerateAnimations(BetterList<GameObject> mapAnimations, float width)
		{
		while (transform.childCount > 0)
			NGUITools.Destroy(transform.GetChild(0).gameObject);
		
		foreach (var mapAnimation in mapAnimations)
			{
			var go = NGUITools.AddChild(gameObject, mapAnimation, false, false);
			go.name = mapAnimation.name;

			go.transform.localScale = new Vector3(width / MapPage.MAP_WIDTH, go.transform.localScale.y, go.transform.localScale.z);
			}
		}
}
