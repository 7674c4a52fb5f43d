// Stand-in for Firebase Remote Config (the static API): the server's values are an in-memory table,
// empty unless a test or the host sets some. A fetch completes on a later frame and copies the table;
// ActivateFetched makes the copy the values GetValue answers. A key with no value answers its
// default (SetDefaults) or, with none, as the real SDK answers an unknown key: false, 0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.RemoteConfig
{
    public enum LastFetchStatus { Success, Failure, Pending }

    public enum FetchFailureReason { Error, Throttled }

    public sealed class ConfigInfo
    {
        public LastFetchStatus LastFetchStatus { get; internal set; } = LastFetchStatus.Pending;
        public FetchFailureReason LastFetchFailureReason { get; internal set; }
        public DateTime FetchTime { get; internal set; }
        public DateTime ThrottledEndTime { get; internal set; }
    }

    public struct ConfigValue
    {
        static readonly string[] trueWords = { "1", "true", "t", "yes", "y", "on" };
        readonly string text;

        internal ConfigValue(string text) { this.text = text ?? ""; }

        public bool BooleanValue => Array.IndexOf(trueWords, (text ?? "").Trim().ToLowerInvariant()) >= 0;

        public long LongValue
        {
            get
            {
                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (long)d : 0;
            }
        }
    }

    public static class FirebaseRemoteConfig
    {
        /// <summary>The values set on the server (the console), as text; what the next fetch receives.</summary>
        public static readonly Dictionary<string, string> ServerValues = new Dictionary<string, string>();
        /// <summary>While true, fetches fail (no connection to the server).</summary>
        public static bool FetchFails;
        static Dictionary<string, string> fetched, active = new Dictionary<string, string>(), defaults = new Dictionary<string, string>();

        public static ConfigInfo Info { get; private set; } = new ConfigInfo();

        static FirebaseRemoteConfig()
        {
            EngineLoop.resetHooks.Add(() =>
            {
                ServerValues.Clear();
                FetchFails = false;
                fetched = null;
                active = new Dictionary<string, string>();
                defaults = new Dictionary<string, string>();
                Info = new ConfigInfo();
            });
        }

        /// <summary>Sets a server value (bool, number or text), as the console would.</summary>
        public static void SetServerValue(string key, object value)
        {
            ServerValues[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            var source = new TaskCompletionSource<bool>();
            Info.LastFetchStatus = LastFetchStatus.Pending;
            EngineLoop.Later(() => Firebase.MainThreadTasks.Complete(source.Task, () =>
            {
                if (FetchFails)
                {
                    Info.LastFetchStatus = LastFetchStatus.Failure;
                    Info.LastFetchFailureReason = FetchFailureReason.Error;
                    source.SetException(new Exception("Remote config fetch failed: server unreachable"));
                    return;
                }
                fetched = new Dictionary<string, string>(ServerValues);
                Info.LastFetchStatus = LastFetchStatus.Success;
                Info.FetchTime = DateTime.UtcNow;
                source.SetResult(true);
            }));
            return source.Task;
        }

        /// <summary>Makes the last fetched values active; false when nothing new was fetched.</summary>
        public static bool ActivateFetched()
        {
            if (fetched == null) return false;
            active = fetched;
            fetched = null;
            return true;
        }

        /// <summary>The values GetValue answers for keys the active values lack.</summary>
        public static void SetDefaults(IDictionary<string, object> values)
        {
            foreach (var kv in values) defaults[kv.Key] = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
        }

        public static ConfigValue GetValue(string key)
        {
            return new ConfigValue(active.TryGetValue(key, out string text) || defaults.TryGetValue(key, out text) ? text : "");
        }
    }
}
