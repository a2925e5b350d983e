/*
 * Buffers analytics about app sessions and single boards in an UpdateProgressData object saved to
 * PlayerPrefs, and uploads it through the web service on request. At start it reports the previous
 * session from its stored start and end timestamps, then stores the new start time. Update then
 * rewrites the end timestamp every five seconds, so a crash or forced close still leaves an
 * approximate end. StartPlay and EndPlay bracket one board, with LogPowerup and LogMatch called in
 * between. SendLogData replaces the buffer with an empty one only when the server reports success.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LoggingManager : SingletonMonoBehaviour<LoggingManager>
{
    public delegate void SendCompleteDelegate(bool success);

    /// <summary>
    /// OS strings longer than this are cut to their first 30 characters before being logged.
    /// </summary>
    public const int MAX_SYSTEM_STRING_LENGTH = 30;

    private const string LAST_SESSION_START_TIME = "LastSessionStartTime";
    private const string LAST_SESSION_END_TIME = "LastSessionEndTime";
    private const float SESSION_SAVE_PERIOD = 5.0f; // Save every 5 secs.

    /// <summary>
    /// Read only through LogData, which creates it on first use.
    /// </summary>
    private UpdateProgressData mLogData;

    // Session data.
    private System.DateTime mSessionStartTime;
    private int mSessionDuration;
    private int mSessionBoardsPlayed;
    private int mSessionLevelsCompleted;
    private string mSessionClientVersion;
    private string mSessionOSVersion;

    // Play data.
    private PuzzleData mPlayLevelData;
    private System.DateTime mPlayStartTime;
    private int mPlayDuration;
    private int mPlayScore;
    private int mPlayStars;
    private UpdateProgressData.PlayOutcome mPlayOutcome;
    private int mPlayMoves;
    private int mPlayPauses;
    private List<string> mPlayPowerups = new List<string>();
    private List<UpdateProgressData.ComboData> mPlayCombos = new List<UpdateProgressData.ComboData>();
    private string mPlayGameplay = string.Empty;

    private DateTime mRunningSessionTimestamp = DateTime.MinValue;

    /// <summary>
    /// Callbacks still waiting for an upload result; removing one through CancelCallback stops it
    /// from being called.
    /// </summary>
    private BetterList<SendCompleteDelegate> callbackList = new BetterList<SendCompleteDelegate>();

    protected override void Init()
    {
        if (PlayerPrefs.HasKey(LAST_SESSION_START_TIME) && PlayerPrefs.HasKey(LAST_SESSION_END_TIME))
        {
            // Log last session.
            var lastSessionStartTime = System.DateTime.ParseExact(PlayerPrefs.GetString(LAST_SESSION_START_TIME), "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.AssumeUniversal);
            StartSession(lastSessionStartTime);
            // Both stored times are UTC strings parsed the same way, so their difference is the
            // previous session's length; e.g. 10:00:00 to 10:12:30 logs 750 seconds.
            var lastSessionEndTime = System.DateTime.ParseExact(PlayerPrefs.GetString(LAST_SESSION_END_TIME), "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.AssumeUniversal);
            EndSession(lastSessionEndTime);
        }

        // Save current session start time, so we can log the session if the game crashes or gets forced closed.
		PlayerPrefs.SetString(LAST_SESSION_START_TIME, System.DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
        PlayerPrefs.Save();

		mRunningSessionTimestamp = System.DateTime.Now;
	}

	private void Update()
	{
		var currentTimestamp = System.DateTime.Now;
		// Saving only after five seconds have passed keeps the stored end time within roughly that
		// much of the real end.
		if ((currentTimestamp - mRunningSessionTimestamp).TotalSeconds > SESSION_SAVE_PERIOD) // Assume session end is approximately now.
		{
			mRunningSessionTimestamp = currentTimestamp;
			PlayerPrefs.SetString(LAST_SESSION_END_TIME, currentTimestamp.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            PlayerPrefs.Save();
		}
	}

	private UpdateProgressData LogData
	{
		get
		{
			// Loads the saved buffer once and falls back to a new empty one when nothing is
			// stored.
			if (mLogData == null)
			{
				mLogData = UpdateProgressData.LoadFromPrefs();
			}

			if (mLogData == null)
			{
				mLogData = new UpdateProgressData();
			}

			return mLogData;
		}
	}

    public void CancelCallback(SendCompleteDelegate onSendComplete)
    {
        callbackList.Remove(onSendComplete);
    }

	public void SendLogData(SendCompleteDelegate onSendComplete = null)
	{
        // A null callback is never registered, and a registered one fires at most once per
        // registration.
        if (onSendComplete != null)
        {
            callbackList.Add(onSendComplete);
        }

		SingletonMonoBehaviour<WebServiceManager>.Instance.SendRequest("Progress", "UpdateProgress", LogData, 
			(success, data) => 
			{
				if (success)
				{
					// Check data, whether successful.
					WebServiceResponse content = data["response"];
					// The buffer is cleared only on the server's success flag; on transport
					// failure or a false flag it is kept for the next upload.
					if (content["success"].BoolValue)
					{
						mLogData = new UpdateProgressData();
						UpdateProgressData.SaveToPrefs(mLogData);
					}
				}

                // Runs on success and failure alike; the callback gets the transport result, not
                // the server's flag.
                TriggerSendComplete(onSendComplete, success);
            });
	}

    private void TriggerSendComplete(SendCompleteDelegate onSendComplete, bool success)
    {
        // Skips callbacks that were cancelled while the request was pending.
        if (onSendComplete != null && callbackList.Contains(onSendComplete))
        {
            callbackList.Remove(onSendComplete);
            onSendComplete(success);
        }
    }

	private void StartSession(System.DateTime sessionStartTime)
	{
		mSessionStartTime = sessionStartTime;
		mSessionClientVersion = GameInfo.Version;
		// e.g. a 45-character OS string is logged as its first 30 characters.
		mSessionOSVersion = SystemInfo.operatingSystem.Length > MAX_SYSTEM_STRING_LENGTH ? SystemInfo.operatingSystem.Substring(0, MAX_SYSTEM_STRING_LENGTH) : SystemInfo.operatingSystem;
	}

	private void EndSession(System.DateTime sessionEndTime)
	{
		// Whole seconds; the int cast drops the fraction.
		mSessionDuration = (int)(sessionEndTime - mSessionStartTime).TotalSeconds;
		LogData.LogSession(mSessionStartTime, mSessionDuration, mSessionBoardsPlayed, mSessionLevelsCompleted, mSessionClientVersion, mSessionOSVersion);
		UpdateProgressData.SaveToPrefs(LogData);
	}

	public void StartPlay(PuzzleData levelData)
	{
		mPlayLevelData = levelData;
		mPlayStartTime = System.DateTime.Now;
	}

	public void EndPlay(int score, int stars, UpdateProgressData.PlayOutcome outcome, int moves, int pauses)
	{
		// Every finished board counts toward the session, and only Won outcomes count as completed
		// levels.
		mSessionBoardsPlayed++;
		if (outcome == UpdateProgressData.PlayOutcome.Won)
		{
			mSessionLevelsCompleted++;
		}

		var endTimestamp = System.DateTime.Now;
		// Duration runs from the last StartPlay, so StartPlay must be called for this board first.
		mPlayDuration = (int)(endTimestamp - mPlayStartTime).TotalSeconds;
		mPlayScore = score;
		mPlayStars = stars;
		mPlayOutcome = outcome;
		mPlayMoves = moves;
		mPlayPauses = pauses;
		LogData.LogPlay(mPlayLevelData, mPlayStartTime, mPlayDuration, mPlayScore, mPlayStars, mPlayOutcome, mPlayMoves, mPlayPauses, mPlayPowerups, mPlayCombos, mPlayGameplay);
		// The powerup and combo lists are emptied after logging so the next board starts with none.
		mPlayPowerups.Clear();
		mPlayCombos.Clear();
		UpdateProgressData.SaveToPrefs(LogData);
	}

	public void LogPowerup(string powerup)
	{
		mPlayPowerups.Add(powerup);
	}

	public void LogMatch(int normalTileCount, int specialTileCount)
	{
		UpdateProgressData.ComboData comboData = null;
		// Linear search for a combo with the same normal and special tile counts; e.g. matches
		// (3,0), (3,0), (4,1) leave two entries with counts 2 and 1.
		for (int i = 0, count = mPlayCombos.Count; i < count; i++)
		{
			if (mPlayCombos[i].firstOrderTiles == normalTileCount &&
			    mPlayCombos[i].secondOrderTiles == specialTileCount)
			{
				comboData = mPlayCombos[i];
				break;
			}
		}

		if (comboData == null)
		{
			comboData = new UpdateProgressData.ComboData();
			comboData.firstOrderTiles = normalTileCount;
			comboData.secondOrderTiles = specialTileCount;
			mPlayCombos.Add(comboData);
		}

		comboData.count++;
	}
}
