/*
 * Collects session and level-play records as strings, turns them into request fields for upload,
 * and keeps them between runs in PlayerPrefs. LogSession and LogPlay append to two lists, and
 * PrepareData copies those lists into "session_log" and "play_log" lists of dictionaries, together
 * with device fields and, in some Facebook states, a token. SaveToPrefs writes the whole object
 * with BinaryFormatter as Base64 text. LoadFromPrefs reads it back through PrefsBinder, which
 * limits the types that may be created. The deserialization constructor parks the arrays, and
 * OnDeserialization copies them into the lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;


using Ionic.Zlib;

using Facebook;
using Facebook.MiniJSON;
using Random = UnityEngine.Random;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[System.Serializable]
public class UpdateProgressData : RequestData, ISerializable, IDeserializationCallback
{
    /// <summary>
    /// Every session field is a string formatted at the moment the session is logged.
    /// </summary>
    [System.Serializable]
    private class SessionData : ISerializable
    {
        public string startTime;
        public string duration;
        public string boardPlayed;
        public string levelsCompleted;
        public string clientVersion;
        public string osVersion;

        public SessionData() {}
        /// <summary>
        /// Reads the same six names that GetObjectData writes; if a name is missing, GetString
        /// throws a SerializationException and the saved data cannot be loaded.
        /// </summary>
        public SessionData(SerializationInfo info, StreamingContext context)
        {
            startTime = info.GetString("startTime");
            duration = info.GetString("duration");
            boardPlayed = info.GetString("boardPlayed");
            levelsCompleted = info.GetString("levelsCompleted");
            clientVersion = info.GetString("clientVersion");
            osVersion = info.GetString("osVersion");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("startTime", startTime);
            info.AddValue("duration", duration);
            info.AddValue("boardPlayed", boardPlayed);
            info.AddValue("levelsCompleted", levelsCompleted);
            info.AddValue("clientVersion", clientVersion);
            info.AddValue("osVersion", osVersion);
        }
    }

    /// <summary>
    /// One played level; every field is a string except combos, which maps a tile-count key to a
    /// boxed int count.
    /// </summary>
    [System.Serializable]
    private class PlayData : ISerializable
    {
        public string package;
        public string level;
        public string startTime;
        public string duration;
        public string score;
        public string stars;
        public string outcome;
        public string moves;
        public string pauses;
        public string powerups;
        public Dictionary<string, object> combos;
        public string gameplay;

        public PlayData() {}
        public PlayData(SerializationInfo info, StreamingContext context)
        {
            package = info.GetString("package");
            level = info.GetString("level");
            startTime = info.GetString("startTime");
            duration = info.GetString("duration");
            score = info.GetString("score");
            stars = info.GetString("stars");
            outcome = info.GetString("outcome");
            moves = info.GetString("moves");
            pauses = info.GetString("pauses");
            powerups = info.GetString("powerups");
            // The combo dictionary is stored as two parallel arrays and rebuilt pair by pair, so
            // both arrays must have the same length and order.
            string[] keys = (string[]) info.GetValue("combos_keys", typeof(object));
            object[] values = (object[]) info.GetValue("combos_values", typeof(object));
            combos = new Dictionary<string, object>();
            for(int i=0, iMax=keys.Length; i<iMax; ++i)
            {
                combos.Add(keys[i], values[i]);
            }
            gameplay = info.GetString("gameplay");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("package", package);
            info.AddValue("level", level);
            info.AddValue("startTime", startTime);
            info.AddValue("duration", duration);
            info.AddValue("score", score);
            info.AddValue("stars", stars);
            info.AddValue("outcome", outcome);
            info.AddValue("moves", moves);
            info.AddValue("pauses", pauses);
            info.AddValue("powerups", powerups);
            // Keys are copied in the dictionary's enumeration order and each value is looked up by
            // its key, which keeps the two arrays aligned.
            string[] keys = new string[combos.Count];
            object[] values = new object[combos.Count];
            combos.Keys.CopyTo(keys, 0);
            for(int i=0, iMax=keys.Length; i<iMax; ++i)
            {
                values[i] = combos[keys[i]];
            }
            info.AddValue("combos_keys", keys);
            info.AddValue("combos_values", values);
            info.AddValue("gameplay", gameplay);
        }
    }

    /// <summary>
    /// Limits what LoadFromPrefs may create to the three progress types, string, object and int, or
    /// arrays of these; any other type name makes loading throw.
    /// </summary>
    private sealed class PrefsBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Removing "[]" lets array types pass, so "System.Object[]" is checked as
            // "System.Object" and an array of the nested PlayData type is checked as PlayData.
            string name = typeName.Replace("[]", string.Empty);
            if(name == typeof(UpdateProgressData).FullName
                || name == typeof(SessionData).FullName
                || name == typeof(PlayData).FullName
                || name == typeof(string).FullName
                || name == typeof(object).FullName
                || name == typeof(int).FullName)
            {
                // The type is resolved from its original name, so an array type comes back as an
                // array.
                return Type.GetType(typeName + ", " + assemblyName);
            }
            throw new SerializationException("Unexpected type in saved progress data: " + typeName);
        }
    }

    /// <summary>
    /// A combo is identified by its two tile counts, and count is how many times it happened.
    /// </summary>
    public class ComboData
    {
        public int firstOrderTiles;
        public int secondOrderTiles;
        public int count;
    }

    /// <summary>
    /// The outcome is stored in lowercase, so Quit is sent as "quit".
    /// </summary>
    public enum PlayOutcome { Won, Lost, Quit }


    /// <summary>
    /// These are the live logs that LogSession and LogPlay append to and that are saved and sent.
    /// </summary>
    private List<SessionData> sessionLog = new List<SessionData>();
    private List<PlayData> playLog = new List<PlayData>();

    /// <summary>
    /// Used only while loading: the deserialization constructor parks the arrays here until
    /// OnDeserialization copies them.
    /// </summary>
    private SessionData[] sessionData;
    private PlayData[] playData;

    public UpdateProgressData() {}
    /// <summary>
    /// The lists are already empty here, because field initializers run before this body.
    /// </summary>
    public UpdateProgressData(SerializationInfo info, StreamingContext context)
    {
        sessionData = (SessionData[]) info.GetValue("sessionLog", typeof(object));
        playData = (PlayData[]) info.GetValue("playLog", typeof(object));
    }

    // The arrays' elements are filled in only once the whole graph is read.
    public void OnDeserialization(object sender)
    {
        sessionLog.AddRange(sessionData);
        playLog.AddRange(playData);
    }

    /// <summary>
    /// The lists are written as arrays, which is the form the binder allows and the constructor
    /// casts back.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("sessionLog", sessionLog.ToArray());
        info.AddValue("playLog", playLog.ToArray());
    }

    protected override void PrepareData()
    {
        // fb_token is set only while FacebookManager is syncing or ready and idle; in any other
        // state the field is not added.
        if(SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.Syncing
            || SingletonMonoBehaviour<FacebookManager>.Instance.State == FacebookManager.FacebookState.ReadyAndIdle)
        {
            this["fb_token"] = SingletonMonoBehaviour<FacebookManager>.Instance.AuthToken;
        }

        this["device_id"] = SystemInfo.deviceUniqueIdentifier;
        // A device model or OS string longer than LoggingManager.MAX_SYSTEM_STRING_LENGTH is cut
        // to that many leading characters; a shorter one passes unchanged.
        this["device_type"] = SystemInfo.deviceModel.Length > LoggingManager.MAX_SYSTEM_STRING_LENGTH ? SystemInfo.deviceModel.Substring(0, LoggingManager.MAX_SYSTEM_STRING_LENGTH) : SystemInfo.deviceModel;
        this["os_version"] = SystemInfo.operatingSystem.Length > LoggingManager.MAX_SYSTEM_STRING_LENGTH ? SystemInfo.operatingSystem.Substring(0, LoggingManager.MAX_SYSTEM_STRING_LENGTH) : SystemInfo.operatingSystem;

        // Each session becomes a dictionary with server-side names such as boards_played, and its
        // values stay the strings made at logging time.
        List<Dictionary<string, object>> logs = new List<Dictionary<string, object>>();
        for(int i=0, iMax=sessionLog.Count; i<iMax; ++i)
        {
            Dictionary<string, object> log = new Dictionary<string, object>();
            log.Add("start_time", sessionLog[i].startTime);
            log.Add("duration", sessionLog[i].duration);
            log.Add("boards_played", sessionLog[i].boardPlayed);
            log.Add("levels_completed", sessionLog[i].levelsCompleted);
            log.Add("client_version", sessionLog[i].clientVersion);
            
            log.Add("os_version", sessionLog[i].osVersion);

            logs.Add(log);
        }
        this["session_log"] = logs;

        List<Dictionary<string, object>> plays = new List<Dictionary<string, object>>();
        for(int i=0, iMax=playLog.Count; i<iMax; ++i)
        {
            Dictionary<string, object> play = new Dictionary<string, object>();
            if(playLog[i].package != "MasterDK") play.Add("package", playLog[i].package); // do not send package name if the default one is being played
            play.Add("level", playLog[i].level);
            play.Add("start_time", playLog[i].startTime);
            play.Add("duration", playLog[i].duration);
            play.Add("score", playLog[i].score);
            play.Add("stars", playLog[i].stars);
            play.Add("outcome", playLog[i].outcome);
            play.Add("moves", playLog[i].moves);
            play.Add("pauses", playLog[i].pauses);
            play.Add("powerups", playLog[i].powerups);
            
            // The combo dictionary is passed as it is, nested inside the play entry.
            play.Add("combos", playLog[i].combos);

            play.Add("gameplay", playLog[i].gameplay);

            plays.Add(play);
        }
        this["play_log"] = plays;
    }

    /// <summary>
    /// Replaces any earlier save under the same PlayerPrefs key with the whole object graph as
    /// Base64 text, then writes PlayerPrefs to storage.
    /// </summary>
    public static void SaveToPrefs(UpdateProgressData data)
    {
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        MemoryStream stream = new MemoryStream();
        binaryFormatter.Serialize(stream, data);
        stream.Position = 0;
        byte[] bytes = stream.ToArray();
        
        string base64 = System.Convert.ToBase64String(bytes);
        
        PlayerPrefs.SetString("UpdateProgressData", base64);
        PlayerPrefs.Save();
        
        stream.Close();
    }

    public static UpdateProgressData LoadFromPrefs()
    {
        // Returns null when nothing has been saved.
        if(!PlayerPrefs.HasKey("UpdateProgressData")) return null;

        string base64 = PlayerPrefs.GetString("UpdateProgressData");
        
        // FromBase64String throws on corrupt text and the binder throws on unexpected types;
        // neither exception is caught here.
        byte[] bytes = System.Convert.FromBase64String(base64);
        MemoryStream stream = new MemoryStream(bytes);
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Binder = new PrefsBinder();
        
        UpdateProgressData data = formatter.Deserialize(stream) as UpdateProgressData;
        stream.Close();
        return data;
    }

    /// <summary>
    /// Stores the session start in UTC and every count as text; both version strings default to
    /// empty.
    /// </summary>
    public void LogSession(System.DateTime startTime, int duration, int boardsPlayed, int levelsCompleted, string clientVersion="", string osVersion="")
    {
        SessionData data = new SessionData();
        // HH is 24-hour, so a start at 2:30 pm UTC is written as 14:30:00 after the date.
        data.startTime = startTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
        data.duration = duration.ToString();
        data.boardPlayed = boardsPlayed.ToString();
        data.levelsCompleted = levelsCompleted.ToString();
        data.clientVersion = clientVersion;
        data.osVersion = osVersion;
        sessionLog.Add(data);
    }

    /// <summary>
    /// Adds one play record; levelData, powerups and combos are read without a null check.
    /// </summary>
    public void LogPlay(PuzzleData levelData, DateTime startTime, int duration, int score, int stars, PlayOutcome outcome, 
                        int moves, int pauses, List<string> powerups, List<ComboData> combos, string gameplay = "")
    {
        PlayData data = new PlayData();
        data.package = levelData.Package.name;
        data.level = levelData.Level.ToString();
        data.startTime = startTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
        data.duration = duration.ToString();
        data.score = score.ToString();
        data.stars = stars.ToString();
        data.outcome = outcome.ToString().ToLower();
        data.moves = moves.ToString();
        data.pauses = pauses.ToString();
        
        string powerupsString = String.Empty;
        // Joins the names with a comma and a space and leaves no trailing separator: ["bomb",
        // "swap"] gives "bomb, swap", and an empty list gives "".
        for(int i=0, iMax=powerups.Count; i<iMax; ++i)
        {
            powerupsString += powerups[i];
            if(i!=iMax-1) powerupsString += ", ";
        }
        data.powerups = powerupsString;

        Dictionary<string, object> combosDict = new Dictionary<string, object>();
        foreach(ComboData combo in combos)
        {
            // After a fixed "00 00 " lead, each count is padded to two digits, second-order first:
            // 3 second-order and 12 first-order tiles give "00 00 03 12", and a count over 99
            // keeps all three digits.
            string key = "00 00 " + combo.secondOrderTiles.ToString("00") + " " + combo.firstOrderTiles.ToString("00");
            // Two combos with the same tile counts produce the same key, and Add throws on the
            // second one.
            combosDict.Add(key, combo.count);
        }
        data.combos = combosDict;

        data.gameplay = gameplay;

        playLog.Add(data);
    }

    #region Public Interface

    /// <summary>
    /// True when either log holds a record.
    /// </summary>
    public bool HasData
    {
        get { return sessionLog.Count > 0 || playLog.Count > 0; }
    }

    #endregion
}
