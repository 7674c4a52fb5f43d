// Stand-in for Google Play Games (a sign-in service): sign-in succeeds for a local player on a
// later frame; scores and achievements are recorded in memory, where tests read them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public sealed class PlayGamesClientConfiguration
    {
        public sealed class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    internal static class SavedGameNamespace { }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;

    public sealed class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        static PlayGamesPlatform instance;
        bool signedIn;
        /// <summary>Best score reported per leaderboard id.</summary>
        public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
        /// <summary>Achievement ids with the number of times each was reported.</summary>
        public static readonly Dictionary<string, int> Achievements = new Dictionary<string, int>();
        public static int LeaderboardUIShown { get; private set; }
        public static bool DebugLogEnabled { get; set; }

        static PlayGamesPlatform()
        {
            EngineLoop.resetHooks.Add(() => { instance = null; Scores.Clear(); Achievements.Clear(); LeaderboardUIShown = 0; Social.Reset(); });
        }

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());
        public static void InitializeInstance(PlayGamesClientConfiguration config) { instance = new PlayGamesPlatform(); }
        public static PlayGamesPlatform Activate() { Social.Active = Instance; return Instance; }

        public ILocalUser localUser => this;
        public bool authenticated => signedIn;
        public string userName => signedIn ? "Local Player" : "";
        public string id => signedIn ? "local-player" : "";

        public void Authenticate(Action<bool> callback)
        {
            // Sign-in always succeeds here with no screen shown, whereas Play Games sign-in can
            // fail or be cancelled.
            EngineLoop.Later(() => { signedIn = true; callback(true); });
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = signedIn;
            if (ok && (!Scores.TryGetValue(board, out var best) || score > best)) Scores[board] = score;
            EngineLoop.Later(() => callback(ok));
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = signedIn;
            // The progress value is ignored here and each call only counts; Play Games uses it to
            // reveal or unlock the achievement.
            if (ok) Achievements[achievementID] = (Achievements.TryGetValue(achievementID, out var n) ? n : 0) + 1;
            EngineLoop.Later(() => callback(ok));
        }

        /// <summary>
        /// This has an empty body in the stub, whereas Play Games opens its achievements screen.
        /// </summary>
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { if (signedIn) LeaderboardUIShown++; }
    }
}
