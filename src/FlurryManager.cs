/*
 * Drives the Flurry Android agent through JNI. Init opens a session for the current Unity activity
 * and tags it with the device identifier; pausing ends the session, resuming starts a new one, and
 * destroying the object ends it. Events take optional parameters written as key=value strings,
 * which are converted to a java.util.HashMap before each call. Timed events are closed by name
 * with EndTimedEvent.
 */
using UnityEngine;
using System;

public class FlurryManager : SingletonMonoBehaviour<FlurryManager>
{
    private const string FLURRY_API_KEY = "YOUR_FLURRY_API_KEY";

    private AndroidJavaClass flurryAgent;
    private AndroidJavaObject currentActivity;

    protected override void Init()
    {
        if (Debug.isDebugBuild) Debug.Log("FlurryManager Init");
        flurryAgent = new AndroidJavaClass("com.flurry.android.FlurryAgent");
        AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        // The activity comes from UnityPlayer.currentActivity, which every session call needs.
        currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
        flurryAgent.CallStatic("onStartSession", currentActivity, FLURRY_API_KEY);
        flurryAgent.CallStatic("setUserId", SystemInfo.deviceUniqueIdentifier);
    }

    protected override void OnDestroy()
    {
        flurryAgent.CallStatic("onEndSession", currentActivity);
        base.OnDestroy();
    }

    private void OnApplicationPause(bool paused)
    {
        // Match Flurry session states to our application pause state
        if (paused) flurryAgent.CallStatic("onEndSession", currentActivity);
        else flurryAgent.CallStatic("onStartSession", currentActivity, FLURRY_API_KEY);
    }

    public void LogEvent(string eventName)
    {
        if (Debug.isDebugBuild) Debug.Log("FlurryManager LogEvent: " + eventName);
        flurryAgent.CallStatic("logEvent", eventName);
    }

    /// <summary>
    /// Each parameter is a key=value string; the Java map is disposed right after the call.
    /// </summary>
    public void LogEvent(string eventName, params string[] parameters)
    {
        if (Debug.isDebugBuild) Debug.Log("FlurryManager LogEvent: " + eventName);
        using (AndroidJavaObject parametersMap = ConvertParametersToMap(parameters))
        {
            flurryAgent.CallStatic("logEvent", eventName, parametersMap);
        }      
    }

    public void LogTimedEvent(string eventName)
    {
        if (Debug.isDebugBuild) Debug.Log("FlurryManager LogTimedEvent: " + eventName);
        // The true argument marks the event as timed, so an EndTimedEvent with the same name
        // closes it.
        flurryAgent.CallStatic("logEvent", eventName, true);
    }

    public void LogTimedEvent(string eventName, params string[] parameters)
    {
        if (Debug.isDebugBuild) Debug.Log("FlurryManager LogTimedEvent: " + eventName);
        string keys, values;
        ConvertParametersToCSV(parameters, out keys, out values);
        using (AndroidJavaObject parametersMap = ConvertParametersToMap(parameters))
        {
            flurryAgent.CallStatic("logEvent", eventName, parametersMap, true);
        }
    }

    public void EndTimedEvent(string eventName)
    {
        if (Debug.isDebugBuild) Debug.Log("FlurryManager EndTimedEvent: " + eventName);
        flurryAgent.CallStatic("endTimedEvent", eventName);
    }

    public void EndTimedEvent(string eventName, params string[] parameters)
    {
        if (Debug.isDebugBuild) Debug.Log("FlurryManager EndTimedEvent: " + eventName);
        string keys, values;
        ConvertParametersToCSV(parameters, out keys, out values);
        using (AndroidJavaObject parametersMap = ConvertParametersToMap(parameters))
        {
            flurryAgent.CallStatic("endTimedEvent", eventName, parametersMap);
        }
    }

    /// <summary>
    /// Joins the valid pairs into parallel comma lists: a = 1 and b=2 give keys a,b and values 1,2.
    /// The two lists stay aligned because both get a comma only for valid pairs.
    /// </summary>
    private void ConvertParametersToCSV(string[] parameters, out string keys, out string values)
    {
        keys = string.Empty;
        values = string.Empty;
        for (int i = 0; i < parameters.Length; i++)
        {
            string[] split = parameters[i].Split('=');
            if (split.Length == 2)
            {
                keys += split[0].Trim() + ",";
                values += split[1].Trim() + ",";
            }
        }
        // Remove the last comma from keys and value
        if (keys.EndsWith(","))
        {
            keys = keys.Substring(0, keys.Length - 1);
            values = values.Substring(0, values.Length - 1);
        }
    }

    /// <summary>
    /// Builds a new HashMap that the caller owns and must dispose. An entry must split on the
    /// equals sign into exactly two parts: level = 3 becomes key level and value 3, while a=b=c or
    /// flag are skipped. A later duplicate key replaces the earlier one.
    /// </summary>
    private AndroidJavaObject ConvertParametersToMap(string[] parameters)
    {
        AndroidJavaObject parametersMap = new AndroidJavaObject("java.util.HashMap");
        // The put method ID is looked up once and reused for every pair, and put is called through
        // raw JNI with Java strings built for the key and the value.
        IntPtr putMethodId = AndroidJNIHelper.GetMethodID(parametersMap.GetRawClass(), "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
        object[] putMethodArgs = new object[2];
        for (int i = 0; i < parameters.Length; i++)
        {
            string[] split = parameters[i].Split('=');
            if (split.Length == 2)
            {
                string key = split[0].Trim();
                string value = split[1].Trim();
                using (AndroidJavaObject javaKeyString = new AndroidJavaObject("java.lang.String", key))
                {
                    using (AndroidJavaObject javaValueString = new AndroidJavaObject("java.lang.String", value))
                    {
                        // The argument array is reused for each pair; the Java strings are
                        // disposed once put returns, and by then the map holds its own references
                        // to them.
                        putMethodArgs[0] = javaKeyString;
                        putMethodArgs[1] = javaValueString;
                        AndroidJNI.CallObjectMethod(parametersMap.GetRawObject(), putMethodId, AndroidJNIHelper.CreateJNIArgArray(putMethodArgs));
                    }
                }
            }
        }
        return parametersMap;
    }
}
