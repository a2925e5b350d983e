/*
 * Controls Chartboost interstitials at the WorldMap location. Init records the install date on
 * first run, adds one to a launch count kept in PlayerPrefs, subscribes to the display and dismiss
 * events, and starts caching an ad. ShowInterstitial shows an ad only to players who have not made
 * a purchase. It also needs the third launch or a day since install, a cached ad, and more than
 * 180 seconds since the last ad.
 */
using UnityEngine;
using System.Collections;
using System;
using ChartboostSDK;

public class ChartboostManager : SingletonMonoBehaviour<ChartboostManager>
{
	private const string CHARTBOOST_INSTALL_DATE = "Chartboost_InstallDate";
	private const string CHARTBOOST_LAUNCH_COUNT = "Chartboost_LaunchCount";
	private const string AD_LOCATION = "WorldMap";
	
	private const string DATE_FORMAT = "MM/dd/yyyy";
	private const int    MINIMUM_DAYS_SINCE_INSTALL = 1;
	private const int    MINIMUM_LAUNCH_COUNT = 3;
	private const float  MINIMUM_SECONDS_BETWEEN_INTERSTITIALS = 180f;
	
	private bool displayingInterstitial;
	/// <summary>
	/// Starting at MinValue lets the first ad pass the 180-second gap check.
	/// </summary>
	private DateTime interstitialLastShown = DateTime.MinValue;
	private CBLocation adLocation = CBLocation.locationFromName(AD_LOCATION);
	
	protected override void Init ()
	{
		if (FreshInstall)
		{
			InstallDate = DateTime.Today;
		}
		++LaunchCount;
		
		Chartboost.didDisplayInterstitial   += DidDisplayInterstitial;
		Chartboost.didDismissInterstitial   += DidDismissInterstitial;
		
		StartCoroutine(CacheInterstitialWhenReady());
	}
		
	public void ShowInterstitial()
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("Chartboost Info: LaunchCount = " + LaunchCount + ", InstallDate = " + InstallDate);
		}
		
		// Either condition is enough. With an install today, the second half first holds tomorrow,
		// because Today + 1 day <= Today is false on the install day itself. LaunchCount reaches 3
		// on the third start.
		if (LaunchCount >= MINIMUM_LAUNCH_COUNT || InstallDate.AddDays(MINIMUM_DAYS_SINCE_INSTALL) <= DateTime.Today)
		{
			if (!StoreManager.Instance.HasPurchased)
			{		
				if (Debug.isDebugBuild)
				{
					Debug.Log("Chartboost Interstitial");
				}
				
				if (CBExternal.hasInterstitial(adLocation))
				{
					if ((DateTime.Now - interstitialLastShown).TotalSeconds > MINIMUM_SECONDS_BETWEEN_INTERSTITIALS)
					{
						CBExternal.showInterstitial(adLocation);
						interstitialLastShown = DateTime.Now;
					}
				}
				// Caching is requested again whether or not an ad was shown.
				StartCoroutine(CacheInterstitialWhenReady());
			}
		}
	}
	
	/// <summary>
	/// Checks every 0.1 seconds until the displayed interstitial is dismissed, then asks for the
	/// next ad to be cached.
	/// </summary>
	private IEnumerator CacheInterstitialWhenReady()
	{
		while (displayingInterstitial)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		CBExternal.cacheInterstitial(adLocation);
	}
	
	private void DidDisplayInterstitial(CBLocation obj)
	{
		displayingInterstitial = true;
	}
	
	private void DidDismissInterstitial(CBLocation obj)
	{
		displayingInterstitial = false;
	}
	
	private bool FreshInstall
	{
		get
		{
			return !PlayerPrefs.HasKey(CHARTBOOST_INSTALL_DATE);
		}
	}
	
	private DateTime InstallDate
	{
		get
		{
			// The stored string is parsed with the current culture. On first run, Init writes this
			// key before anything reads it.
			return DateTime.ParseExact(PlayerPrefs.GetString(CHARTBOOST_INSTALL_DATE), DATE_FORMAT, null);
		}
		
		set
		{
			PlayerPrefs.SetString(CHARTBOOST_INSTALL_DATE, value.ToString(DATE_FORMAT));
			PlayerPrefs.Save();
		}
	}
	
	private int LaunchCount
	{
		get
		{
			// A missing key counts as zero, so the first launch stores 1.
			return PlayerPrefs.HasKey(CHARTBOOST_LAUNCH_COUNT) ? PlayerPrefs.GetInt(CHARTBOOST_LAUNCH_COUNT) : 0;
		}
		
		set
		{
			PlayerPrefs.SetInt(CHARTBOOST_LAUNCH_COUNT, value);
			PlayerPrefs.Save();
		}
	}
}
