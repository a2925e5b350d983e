// Stand-in for the AdColony video ad plugin (AdColony, ADCVideoZoneType). A plain replacement that
// lets the game's code run headless: a configured zone always has a video, and a shown video plays to
// its end at once (OnVideoFinished(true)).
using System;
using System.Collections.Generic;

public enum ADCVideoZoneType
{
	None,
	Interstitial,
	V4VC
}

public static class AdColony
{
	static readonly HashSet<string> zones = new HashSet<string>();

	// Raised when a video ends; the argument tells whether an ad was shown.
	public static Action<bool> OnVideoFinished;

	// How many videos were played, so the host can tell.
	public static int VideosPlayed;

	public static void Configure(string appVersion, string appId, params string[] zoneIds)
	{
		zones.UnionWith(zoneIds);
	}

	public static bool IsVideoAvailable(string zoneId)
	{
		return zones.Contains(zoneId);
	}

	public static bool ShowVideoAd(string zoneId)
	{
		if (!IsVideoAvailable(zoneId))
		{
			return false;
		}
		VideosPlayed++;
		if (OnVideoFinished != null)
		{
			OnVideoFinished(true);
		}
		return true;
	}
}
