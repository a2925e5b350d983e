/*
 * Only holds the labels for a level's name and high score.
 */
using UnityEngine;

public class LocationLevelPanel : MonoBehaviour 
{
	public UILabel levelNameLabel;
	public UILabel highScoreLabel;
}
