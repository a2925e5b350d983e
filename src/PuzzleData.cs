/*
 * Serializable record for one level: owning package, 1-based level number, prefab name, three star
 * goals, hidden flag and reward. The constructor sizes StarGoals to three.
 */
using UnityEngine;

[System.Serializable]
public class PuzzleData
{
	public PuzzleData(PuzzlePackage package)
	{
		Package = package;
		StarGoals = new int[3];
	}

    [HideInInspector]
    public PuzzlePackage Package;

	public int Level;
	public string Name;

	[HideInInspector]
	public int[] StarGoals;

    public bool Hidden;

    public ObjectiveController.LevelRewardType rewardType;
    public int rewardAmount = 1;
}
