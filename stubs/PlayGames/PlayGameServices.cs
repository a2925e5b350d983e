// Stand-in for the Google Play Game Services plugin (PlayGameServices, GPGAchievementMetadata). A plain
// replacement that lets the game's code run headless: authenticate signs in a local player; scores and
// achievement steps are kept in PlayerPrefs and read back as the service's metadata.
using System.Collections.Generic;
using UnityEngine;

public class GPGAchievementMetadata
{
	public string achievementId;
	public int completedSteps;
	public int numberOfSteps;
}

public static class PlayGameServices
{
	const string STEPS_KEY = "PlayGames.achievement.";
	const string SCORE_KEY = "PlayGames.score.";

	// The achievements set up for the game on the service's console (id, steps to unlock), as the
	// game's AchievementManager names them.
	static readonly string[] ACHIEVEMENTS =
	{
		"STARS_10 10", "STARS_50 50", "STARS_100 100", "STARS_250 250", "STARS_500 500",
		"KILLS_10 10", "KILLS_50 50", "KILLS_100 100", "KILLS_250 250", "KILLS_500 500", "KILLS_1000 1000",
		"SNIPER_SHOT_5 5", "SNIPER_SHOT_25 25", "SNIPER_SHOT_50 50", "SNIPER_SHOT_100 100",
		"GRENADE_5 5", "GRENADE_25 25", "GRENADE_50 50", "GRENADE_100 100",
		"BODYGUARD_5 5", "BODYGUARD_25 25", "BODYGUARD_50 50", "BODYGUARD_100 100",
		"RADICAL_COMBO 1", "MONSTER_COMBO 1"
	};

	static bool signedIn;

	// Set when the achievements screen is asked for, so the host can show it.
	public static bool AchievementsShown;

	public static bool isSignedIn()
	{
		return signedIn;
	}

	public static void authenticate()
	{
		signedIn = true;
	}

	// Keeps the player's best score on each leaderboard.
	public static void submitScore(string leaderboardId, long score)
	{
		if (score > GetScore(leaderboardId))
		{
			PlayerPrefs.SetString(SCORE_KEY + leaderboardId, score.ToString());
			PlayerPrefs.Save();
		}
	}

	public static long GetScore(string leaderboardId)
	{
		long score;
		long.TryParse(PlayerPrefs.GetString(SCORE_KEY + leaderboardId), out score);
		return score;
	}

	public static void incrementAchievement(string achievementId, int numSteps)
	{
		GPGAchievementMetadata achievement = Find(achievementId);
		if (achievement != null)
		{
			SetSteps(achievement, achievement.completedSteps + numSteps);
		}
	}

	public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
	{
		GPGAchievementMetadata achievement = Find(achievementId);
		if (achievement != null)
		{
			SetSteps(achievement, achievement.numberOfSteps);
		}
	}

	public static List<GPGAchievementMetadata> getAllAchievementMetadata()
	{
		List<GPGAchievementMetadata> list = new List<GPGAchievementMetadata>();
		foreach (string entry in ACHIEVEMENTS)
		{
			string[] parts = entry.Split(' ');
			GPGAchievementMetadata achievement = new GPGAchievementMetadata();
			achievement.achievementId = "ACHIEVEMENT_ID_" + parts[0];
			achievement.numberOfSteps = int.Parse(parts[1]);
			achievement.completedSteps = PlayerPrefs.GetInt(STEPS_KEY + achievement.achievementId);
			list.Add(achievement);
		}
		return list;
	}

	public static void showAchievements()
	{
		AchievementsShown = true;
	}

	static GPGAchievementMetadata Find(string achievementId)
	{
		foreach (GPGAchievementMetadata achievement in getAllAchievementMetadata())
		{
			if (achievement.achievementId == achievementId)
			{
				return achievement;
			}
		}
		Debug.LogWarning("PlayGameServices: no achievement " + achievementId);
		return null;
	}

	static void SetSteps(GPGAchievementMetadata achievement, int steps)
	{
		PlayerPrefs.SetInt(STEPS_KEY + achievement.achievementId, Mathf.Min(steps, achievement.numberOfSteps));
		PlayerPrefs.Save();
	}
}
