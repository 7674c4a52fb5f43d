// Stand-in for Unity Analytics' standard events (UnityEngine.Analytics.AnalyticsEvent): each event
// is printed through Debug.Log and kept in a list that tests read; Engine.Reset empties it.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class AnalyticsEvent
    {
        static readonly List<string> sent = new List<string>();

        /// <summary>The events sent so far, as "level_start CampaignA_3", "level_fail CampaignB_7".</summary>
        public static IReadOnlyList<string> Sent => sent;

        static AnalyticsEvent()
        {
            EngineLoop.resetHooks.Add(sent.Clear);
        }

        static AnalyticsResult Send(string eventName, string levelName)
        {
            string line = eventName + " " + levelName;
            sent.Add(line);
            Debug.Log("Analytics " + line);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult LevelStart(string levelName) => Send("level_start", levelName);
        public static AnalyticsResult LevelFail(string levelName) => Send("level_fail", levelName);
    }
}
