/*
 * Holds a level's tutorial data and answers lookups by step number. Steps come from the combined
 * tutorialSteps array, split by each entry's isStory flag. When that array is empty, the separate
 * game and story arrays are used instead. Start publishes the instance through the static Main.
 */
using UnityEngine;
using System.Xml.Serialization;

public class TutorialInfo : MonoBehaviour {
	public bool NoFail;

	public enum SpecialTutorial
	{
		// nothing special
		None,
		HammerTutorial,
		GrenadeTutorial,
		ProtectorTutorial
	}

	public SpecialTutorial specialTutorial;

	//If there is a freebie to give the player at their first time at the exit
	public string FreebieString;

	//The amount of free items we give each time the string is given
	public int FreeItems = 1;
	/// <summary>
	/// When this array is non-empty it takes precedence, and the two split arrays below are
	/// ignored.
	/// </summary>
	public TutorialStepInfo[] tutorialSteps = new TutorialStepInfo[0];

	public TutorialStepInfo[] storyTutorialSteps = new TutorialStepInfo[0];
	public TutorialStepInfo[] gameTutorialSteps = new TutorialStepInfo[0];

	private static TutorialInfo main = null;
	
	public static TutorialInfo Main { get { return main; }}

	/// <summary>
	/// Returns the first non-story step with that number, or null when none matches.
	/// </summary>
	public TutorialStepInfo GetTutorialStep(int tutorialStep)
	{
		if (tutorialSteps != null && tutorialSteps.Length > 0)
		{
			foreach(TutorialStepInfo info in tutorialSteps)
			{
				if (!info.isStory && info.tutorialStep == tutorialStep)
				{
					return info;
				}
			}
		}
		else
		{
			foreach(TutorialStepInfo info in gameTutorialSteps)
			{
				if (info.tutorialStep == tutorialStep)
				{
					return info;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Returns every story step with that number in array order, or an empty list; the result is
	/// never null.
	/// </summary>
	public BetterList<TutorialStepInfo> GetStorySteps(int tutorialStep)
	{
		BetterList<TutorialStepInfo> retval = new BetterList<TutorialStepInfo>();

		if (tutorialSteps != null && tutorialSteps.Length > 0)
		{
			foreach(TutorialStepInfo info in tutorialSteps)
			{
				if (info.isStory && info.tutorialStep == tutorialStep)
				{
					retval.Add(info);
				}
			}
		}
		else
		{
			foreach(TutorialStepInfo info in storyTutorialSteps)
			{
				if (info.tutorialStep == tutorialStep)
				{
					retval.Add(info);
				}
			}
		}

		return retval;
	}

	void Start()
	{
		main = this;
	}
}
