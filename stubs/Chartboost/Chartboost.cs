// Stand-in for the Chartboost SDK (ChartboostSDK: Chartboost, CBExternal, CBLocation). A plain
// replacement that lets the game's code run headless: a cached interstitial is shown at once, raising
// the display and then the dismiss event; the host can read how many were shown.
using System;
using System.Collections.Generic;

namespace ChartboostSDK
{
	public class CBLocation
	{
		CBLocation(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public static CBLocation locationFromName(string name)
		{
			return new CBLocation(name);
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public static class Chartboost
	{
		public static event Action<CBLocation> didDisplayInterstitial;
		public static event Action<CBLocation> didDismissInterstitial;

		internal static void RaiseDisplay(CBLocation location)
		{
			if (didDisplayInterstitial != null)
			{
				didDisplayInterstitial(location);
			}
		}

		internal static void RaiseDismiss(CBLocation location)
		{
			if (didDismissInterstitial != null)
			{
				didDismissInterstitial(location);
			}
		}
	}

	public static class CBExternal
	{
		static readonly HashSet<string> cached = new HashSet<string>();

		// How many interstitials were shown, and where the last one was.
		public static int ShownCount;
		public static string LastShownLocation;

		public static void cacheInterstitial(CBLocation location)
		{
			cached.Add(location.Name);
		}

		public static bool hasInterstitial(CBLocation location)
		{
			return cached.Contains(location.Name);
		}

		// A shown interstitial is used up; the player closes it straight away.
		public static void showInterstitial(CBLocation location)
		{
			if (!cached.Remove(location.Name))
			{
				return;
			}
			ShownCount++;
			LastShownLocation = location.Name;
			Chartboost.RaiseDisplay(location);
			Chartboost.RaiseDismiss(location);
		}
	}
}
