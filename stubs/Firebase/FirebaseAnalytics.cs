// Stand-in for Firebase Analytics: each logged event prints one line and is kept in a list that
// tests read.
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public const string EventEarnVirtualCurrency = "earn_virtual_currency";
        public const string EventSpendVirtualCurrency = "spend_virtual_currency";

        public sealed class LoggedEvent
        {
            public string Name;
            public string ParameterName;
            public object ParameterValue;
            public override string ToString() => ParameterName == null ? Name : Name + " " + ParameterName + "=" + ParameterValue;
        }

        /// <summary>Every event logged since the last reset, in order.</summary>
        public static readonly List<LoggedEvent> Logged = new List<LoggedEvent>();

        static FirebaseAnalytics() { EngineLoop.resetHooks.Add(Logged.Clear); }

        public static void LogEvent(string name) { Log(name, null, null); }
        public static void LogEvent(string name, string parameterName, long parameterValue) { Log(name, parameterName, parameterValue); }
        public static void LogEvent(string name, string parameterName, int parameterValue) { Log(name, parameterName, (long)parameterValue); }

        /// <summary>
        /// Nothing is sent to Firebase in this stub, whereas the real LogEvent queues the event for
        /// upload.
        /// </summary>
        static void Log(string name, string parameterName, object value)
        {
            var e = new LoggedEvent { Name = name, ParameterName = parameterName, ParameterValue = value };
            Logged.Add(e);
            Debug.Log("FirebaseAnalytics: " + e);
        }
    }
}
