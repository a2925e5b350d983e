/*
 * Keeps two AdMob banners, one at the top of the screen and one at the bottom, and shows at most
 * one of them at a time. Players who have made a purchase never see either banner.
 */
using UnityEngine;
using GoogleMobileAds.Api;

public class AdMobManager : SingletonMonoBehaviour<AdMobManager>
{
	private const string AD_UNIT_ID = "YOUR_ADMOB_AD_UNIT_ID";
	
	private BannerView bottomBannerView;
	private BannerView topBannerView;
	
	/// <summary>
	/// Both banners are built and loaded up front, then hidden, so nothing appears on screen until
	/// ShowBanner is called.
	/// </summary>
	protected override void Init()
	{
		bottomBannerView = new BannerView(AD_UNIT_ID, AdSize.Banner, AdPosition.Bottom);
		topBannerView = new BannerView(AD_UNIT_ID, AdSize.Banner, AdPosition.Top);
			
		if (bottomBannerView != null)
		{
			bottomBannerView.LoadAd(new AdRequest.Builder().Build());
		}
		
		if (topBannerView != null)
		{
			topBannerView.LoadAd(new AdRequest.Builder().Build());
		}
		
		HideBanner();
	}
	
	/// <summary>
	/// Any position other than Bottom, such as Top, shows the top banner. The other banner is
	/// always hidden, even when a purchase blocks the requested one.
	/// </summary>
	public void ShowBanner(AdPosition position = AdPosition.Bottom)
	{
		if (position == AdPosition.Bottom)
		{
			if (bottomBannerView != null && !StoreManager.Instance.HasPurchased)
			{
				bottomBannerView.Show();
			}
			
			if (topBannerView != null)
			{
				topBannerView.Hide();
			}
		}
		else
		{
			if (bottomBannerView != null)
			{
				bottomBannerView.Hide();
			}
			
			if (topBannerView != null && !StoreManager.Instance.HasPurchased)
			{
				topBannerView.Show();
			}
		}
	}
	
	public void HideBanner()
	{
		if (bottomBannerView != null)
		{
			bottomBannerView.Hide();
		}
		
		if (topBannerView != null)
		{
			topBannerView.Hide();
		}
	}
}
