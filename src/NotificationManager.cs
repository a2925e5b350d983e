/*
 * Local notifications for the player. The setting is remembered in PlayerPrefs (on by default).
 * ScheduleNotification(FullLives) works out when the lives are full again from SaveData's life
 * timer, and hands the notice to the device's notification service (EtceteraAndroid) in place of
 * the one before; turning notifications off cancels it.
 */
using UnityEngine;

public class NotificationManager : SingletonMonoBehaviour<NotificationManager>
{
	public enum NotificationType
	{
		FullLives
	}

	private const string NOTIFICATIONS_ENABLED_KEY = "NotificationsEnabled";

	public bool NotificationsEnabled
	{
		get { return PlayerPrefs.GetInt(NOTIFICATIONS_ENABLED_KEY, 1) == 1; }
		set
		{
			PlayerPrefs.SetInt(NOTIFICATIONS_ENABLED_KEY, value ? 1 : 0);
			PlayerPrefs.Save();
			if (!value) EtceteraAndroid.cancelAllNotifications();
		}
	}

	protected override void Init()
	{
	}

	public void ScheduleNotification(NotificationType type)
	{
		EtceteraAndroid.cancelAllNotifications();
		if (!NotificationsEnabled) return;

		SaveData.UpdateLives();
		if (SaveData.Lives >= SaveData.LIFE_MAXIMUM) return;

		// The next life comes in RegenCounter seconds, each one after it a full regeneration later
		int seconds = SaveData.RegenCounter + (SaveData.LIFE_MAXIMUM - SaveData.Lives - 1) * SaveData.LIFE_REGEN_SECONDS;
		EtceteraAndroid.scheduleNotification(seconds, "Your lives are full!", "Come back and play.", "Your lives are full!", type.ToString());
	}
}
