/*
 * Leaderboard request for one level. The package name is sent except for MasterDK, and the
 * Facebook token is added at send time.
 */
using UnityEngine;

public class GetLeaderboardData : RequestData {
	public GetLeaderboardData(PuzzleData levelData) {
		if(levelData.Package.name != "MasterDK") {
			this["package"] = 	levelData.Package.name;
		}
		this["level"] = 		levelData.Level;
	}
	
	protected override void PrepareData() {
		this["fb_token"] = 			FacebookManager.Instance.AuthToken;
	}
}
