// Stand-in for the Google Mobile Ads plugin (GoogleMobileAds.Api: BannerView, AdSize, AdPosition,
// AdRequest). A plain replacement that lets the game's code run headless: a banner loads nothing and
// only remembers whether it is shown, so the host can tell.
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
	public enum AdPosition
	{
		Top,
		Bottom
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize();
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class BannerView
	{
		// Every banner made, so the host can tell which are on screen.
		public static readonly List<BannerView> All = new List<BannerView>();

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			Position = position;
			All.Add(this);
		}

		public AdPosition Position { get; private set; }
		public bool IsShown { get; private set; }

		public void LoadAd(AdRequest request)
		{
		}

		public void Show()
		{
			IsShown = true;
		}

		public void Hide()
		{
			IsShown = false;
		}
	}
}
