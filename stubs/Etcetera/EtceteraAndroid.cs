// Stand-in for Prime31's Etcetera Android plugin (EtceteraAndroid). A plain replacement that lets the
// game's code run headless: nothing is opened on a device; each call records what was asked in a
// public field, so the host can show it. Local notifications are kept while the run lasts, each
// with the time it is due; none is posted.
using System;
using System.Collections.Generic;

public static class EtceteraAndroid
{
	public class Notification
	{
		public DateTime Due;
		public string Title;
	}

	// The local notifications scheduled and not cancelled.
	public static readonly List<Notification> Notifications = new List<Notification>();

	// The page last asked for, and whether the inline web view is open.
	public static string LastWebViewUrl;
	public static bool InlineWebViewOpen;

	// The review prompt last asked for.
	public static bool ReviewAsked;
	public static string ReviewTitle;
	public static string ReviewMessage;

	public static void showWebView(string url)
	{
		LastWebViewUrl = url;
	}

	public static void inlineWebViewShow(string url, int x, int y, int width, int height)
	{
		LastWebViewUrl = url;
		InlineWebViewOpen = true;
	}

	public static void inlineWebViewClose()
	{
		InlineWebViewOpen = false;
	}

	public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
	{
		ReviewAsked = true;
		ReviewTitle = title;
		ReviewMessage = message;
	}

	public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData)
	{
		Notifications.Add(new Notification { Due = DateTime.Now.AddSeconds(secondsFromNow), Title = title });
		return Notifications.Count;
	}

	public static void cancelAllNotifications()
	{
		Notifications.Clear();
	}
}
