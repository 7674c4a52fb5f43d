// Stand-in for Flurry analytics (namespace Analytics): the session start is recorded, and each event
// prints one line and is kept in a list that tests read.
using System.Collections.Generic;
using UnityEngine;

namespace Analytics
{
    public enum LogLevel { All }

    public interface IAnalytics
    {
        void SetLogLevel(LogLevel level);
        void StartSession(string iosApiKey, string androidApiKey);
    }

    public abstract class MonoSingleton<T> where T : MonoSingleton<T>, new()
    {
        static T instance;
        static MonoSingleton() { EngineLoop.resetHooks.Add(() => instance = null); }
        public static T Instance => instance ?? (instance = new T());
    }

    public sealed class Flurry : MonoSingleton<Flurry>, IAnalytics
    {
        public LogLevel Level { get; private set; }
        /// <summary>The API key of the running session (the platform's one); null before StartSession.</summary>
        public string SessionApiKey { get; private set; }

        public void SetLogLevel(LogLevel level) { Level = level; }

        public void StartSession(string iosApiKey, string androidApiKey)
        {
            SessionApiKey = Application.platform == RuntimePlatform.IPhonePlayer ? iosApiKey : androidApiKey;
            Debug.Log("Flurry: session started");
        }
    }

    public static class FlurryAndroid
    {
        public static bool LogEnabled { get; private set; }
        /// <summary>Every event logged since the last reset, in order.</summary>
        public static readonly List<string> LoggedEvents = new List<string>();

        static FlurryAndroid() { EngineLoop.resetHooks.Add(() => { LogEnabled = false; LoggedEvents.Clear(); }); }

        public static void SetLogEnabled(bool enabled) { LogEnabled = enabled; }

        public static void LogEvent(string eventId)
        {
            LoggedEvents.Add(eventId);
            Debug.Log("Flurry: " + eventId);
        }
    }
}
