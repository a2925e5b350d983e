/*
 * Local notifications for the player. The setting is remembered in PlayerPrefs (on by default).
 * ScheduleNotification(FullLives) works out when the lives are full again from SaveData's life
 * timer. The device's notification service is a stand-in: the time is kept in FullLivesTime and
 * logged; turning notifications off cancels it.
 */
using UnityEngine;
using System;

public class NotificationManager : SingletonMonoBehaviour<NotificationManager>
{
	public enum NotificationType
	{
		FullLives
	}

	private const string NOTIFICATIONS_ENABLED_KEY = "NotificationsEnabled";

	// When the scheduled full-lives notification is due; null when none is scheduled
	public DateTime? FullLivesTime { get; private set; }

	public bool NotificationsEnabled
	{
		get { return PlayerPrefs.GetInt(NOTIFICATIONS_ENABLED_KEY, 1) == 1; }
		set
		{
			PlayerPrefs.SetInt(NOTIFICATIONS_ENABLED_KEY, value ? 1 : 0);
			PlayerPrefs.Save();
			if (!value) FullLivesTime = null;
		}
	}

	protected override void Init()
	{
	}

	public void ScheduleNotification(NotificationType type)
	{
		FullLivesTime = null;
		if (!NotificationsEnabled) return;

		SaveData.UpdateLives();
		if (SaveData.Lives >= SaveData.LIFE_MAXIMUM) return;

		// The next life comes in RegenCounter seconds, each one after it a full regeneration later
		int seconds = SaveData.RegenCounter + (SaveData.LIFE_MAXIMUM - SaveData.Lives - 1) * SaveData.LIFE_REGEN_SECONDS;
		FullLivesTime = DateTime.Now.AddSeconds(seconds);
		Debug.Log("NotificationManager: " + type + " notification scheduled at " + FullLivesTime.Value);
	}
}
