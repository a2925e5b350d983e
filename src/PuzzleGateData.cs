/*
 * Serializable gate entry; HasEnoughStars passes when saved stars reach the requirement, and
 * always passes where no gate exists.
 */
using System;
using UnityEngine;

[Serializable]
public class PuzzleGateData
{
    public int level;
    public int starsRequired;

    public static bool HasEnoughStars(PuzzlePackage package, int level)
    {
		return SaveData.GetTotalStars(package) >= package.StarsRequiredAtGate(level);
    }
}
