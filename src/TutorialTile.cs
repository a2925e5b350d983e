/*
 * A tile of a tutorial level's blackout layer. The board overlayer shows the slot beneath it in the
 * tutorial steps listed in tutorialStep, and points a doodad at it in doodadDirection.
 */
using UnityEngine;

public class TutorialTile : MonoBehaviour
{
	public int[] tutorialStep = new int[0];
	public TutorialDoodad.Direction doodadDirection = TutorialDoodad.Direction.None;
}
