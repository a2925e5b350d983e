/*
 * Signs the player in to Play Game Services and reports game results there. ReportScores submits
 * the star total to a leaderboard. It then reads the server's completed steps for every
 * achievement and pushes only the missing steps for each tier of stars, kills, sniper shots,
 * grenades and bodyguards. The two combo methods unlock one-shot achievements directly. Each ID
 * array lines up by index with its requirement array, which gives that tier's total step count.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementManager : SingletonMonoBehaviour<AchievementManager> {
	private const string STAR_LEADERBOARD = "LEADERBOARD_ID_STARS";
	private string[] STAR_ACHIEVEMENTS = new string[] {
		"ACHIEVEMENT_ID_STARS_10", "ACHIEVEMENT_ID_STARS_50", "ACHIEVEMENT_ID_STARS_100", "ACHIEVEMENT_ID_STARS_250", "ACHIEVEMENT_ID_STARS_500"
	};
	private int[] STAR_REQUIREMENTS = new int[] {
		10, 50, 100, 250, 500
	};
	
	private string[] KILL_ACHIEVEMENTS = new string[] {
		"ACHIEVEMENT_ID_KILLS_10", "ACHIEVEMENT_ID_KILLS_50",
		"ACHIEVEMENT_ID_KILLS_100", "ACHIEVEMENT_ID_KILLS_250",
		"ACHIEVEMENT_ID_KILLS_500", "ACHIEVEMENT_ID_KILLS_1000"
	};
	private int[] KILL_REQUIREMENTS = new int[] {
		10, 50, 100, 250, 500, 1000
	};
	
	private const string RADICAL_COMBO_ACHIEVEMENT = "ACHIEVEMENT_ID_RADICAL_COMBO";
	private const string MONSTER_COMBO_ACHIEVEMENT = "ACHIEVEMENT_ID_MONSTER_COMBO";
	
	private string[] SNIPER_SHOT_ACHIEVEMENTS = new string[] {
		"ACHIEVEMENT_ID_SNIPER_SHOT_5", "ACHIEVEMENT_ID_SNIPER_SHOT_25",
		"ACHIEVEMENT_ID_SNIPER_SHOT_50", "ACHIEVEMENT_ID_SNIPER_SHOT_100"
	};
	private int[] SNIPER_SHOT_REQUIREMENTS = new int[] {
		5, 25, 50, 100
	};
	
	private string[] GRENADE_ACHIEVEMENTS = new string[] {
		"ACHIEVEMENT_ID_GRENADE_5", "ACHIEVEMENT_ID_GRENADE_25",
		"ACHIEVEMENT_ID_GRENADE_50", "ACHIEVEMENT_ID_GRENADE_100"
	};
	private int[] GRENADE_REQUIREMENTS = new int[] {
		5, 25, 50, 100
	};
	
	private string[] BODYGUARD_ACHIEVEMENTS = new string[] {
		"ACHIEVEMENT_ID_BODYGUARD_5", "ACHIEVEMENT_ID_BODYGUARD_25",
		"ACHIEVEMENT_ID_BODYGUARD_50", "ACHIEVEMENT_ID_BODYGUARD_100"
	};
	private int[] BODYGUARD_REQUIREMENTS = new int[] {
		5, 25, 50, 100
	};
	
	protected override void Init() {
		// Sign-in is only attempted when the player is not already signed in. Any later reports
		// are skipped until sign-in succeeds.
		if (!PlayGameServices.isSignedIn()) {
			PlayGameServices.authenticate();
		}
	}
	
	public void ReportScores(int starsEarned, int zombiesKilled, int sniperShotsUsed, int grenadesUsed, int bodyguardsUsed) {
		// Without a session nothing is sent, not even the leaderboard score.
		if (!PlayGameServices.isSignedIn()) {
			return;
		}
		
		PlayGameServices.submitScore(STAR_LEADERBOARD, starsEarned);
		// Progress is fetched once and shared by all five loops. Tiers the server does not list
		// are skipped.
		Dictionary<string, int> progress = GetAchievementProgress();
		
		for (int i = 0; i < STAR_ACHIEVEMENTS.Length; i++) {
			if (!progress.ContainsKey(STAR_ACHIEVEMENTS[i])) {
				continue;
			}
			
			// The increment is the gap between the passed count and the steps already recorded,
			// capped at the steps left in the tier. For example, with 70 stars, the 50-star tier
			// at 20 steps gets clamp(50, 0, 30) = 30, and the 100-star tier at 20 steps gets 50. A
			// count at or below recorded progress clamps to 0, so nothing is sent.
			int increment = Mathf.Clamp(starsEarned - progress[STAR_ACHIEVEMENTS[i]], 0, STAR_REQUIREMENTS[i] - progress[STAR_ACHIEVEMENTS[i]]);
			if (increment > 0) {
				PlayGameServices.incrementAchievement(STAR_ACHIEVEMENTS[i], increment);
			}
		}
		
		for (int i = 0; i < KILL_ACHIEVEMENTS.Length; i++) {
			if (!progress.ContainsKey(KILL_ACHIEVEMENTS[i])) {
				continue;
			}
			
			// Same gap-and-cap rule, applied to kills.
			int increment = Mathf.Clamp(zombiesKilled - progress[KILL_ACHIEVEMENTS[i]], 0, KILL_REQUIREMENTS[i] - progress[KILL_ACHIEVEMENTS[i]]);
			if (increment > 0) {
				PlayGameServices.incrementAchievement(KILL_ACHIEVEMENTS[i], increment);
			}
		}

		for (int i = 0; i < SNIPER_SHOT_ACHIEVEMENTS.Length; i++) {
			if (!progress.ContainsKey(SNIPER_SHOT_ACHIEVEMENTS[i])) {
				continue;
			}
			
			int increment = Mathf.Clamp(sniperShotsUsed - progress[SNIPER_SHOT_ACHIEVEMENTS[i]], 0, SNIPER_SHOT_REQUIREMENTS[i] - progress[SNIPER_SHOT_ACHIEVEMENTS[i]]);
			if (increment > 0) {
				PlayGameServices.incrementAchievement(SNIPER_SHOT_ACHIEVEMENTS[i], increment);
			}
		}
		
		for (int i = 0; i < GRENADE_ACHIEVEMENTS.Length; i++) {
			if (!progress.ContainsKey(GRENADE_ACHIEVEMENTS[i])) {
				continue;
			}
			
			int increment = Mathf.Clamp(grenadesUsed - progress[GRENADE_ACHIEVEMENTS[i]], 0, GRENADE_REQUIREMENTS[i] - progress[GRENADE_ACHIEVEMENTS[i]]);
			if (increment > 0) {
				PlayGameServices.incrementAchievement(GRENADE_ACHIEVEMENTS[i], increment);
			}
		}
		
		for (int i = 0; i < BODYGUARD_ACHIEVEMENTS.Length; i++) {
			if (!progress.ContainsKey(BODYGUARD_ACHIEVEMENTS[i])) {
				continue;
			}
			
			int increment = Mathf.Clamp(bodyguardsUsed - progress[BODYGUARD_ACHIEVEMENTS[i]], 0, BODYGUARD_REQUIREMENTS[i] - progress[BODYGUARD_ACHIEVEMENTS[i]]);
			if (increment > 0) {
				PlayGameServices.incrementAchievement(BODYGUARD_ACHIEVEMENTS[i], increment);
			}
		}
	}

    /// <summary>
    /// Unlocks outright with no step counting, so repeated calls do no more than the first.
    /// </summary>
    public void ReportRadicalCombo()
    {
        PlayGameServices.unlockAchievement(RADICAL_COMBO_ACHIEVEMENT, true);
    }

    public void ReportMonsterCombo()
    {
        PlayGameServices.unlockAchievement(MONSTER_COMBO_ACHIEVEMENT, true);
    }
	
	private Dictionary<string, int> GetAchievementProgress() {
		// Maps each achievement ID to its completed step count as reported by the service.
		Dictionary<string, int> progress = new Dictionary<string, int>();
		
		foreach (GPGAchievementMetadata achievement in PlayGameServices.getAllAchievementMetadata()) {
			progress.Add(achievement.achievementId, achievement.completedSteps);
		}
		return progress;
	}
}
