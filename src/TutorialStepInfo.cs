/*
 * Serializable record for one tutorial step: its number, dialogue text, speaking character and
 * behaviour flags.
 */
using UnityEngine;
using System.Xml.Serialization;


[System.Serializable]
public class TutorialStepInfo {
	public int tutorialStep;
	public string dialogue;
	public bool dialogueOnly;
	public enum Character{
		Friend,
		Villain,
		VillainAngry
	}

	public Character character;

	public bool isPowerUpTutorial;
	public bool isStory;
}
