// Stand-in for the Unity engine (UnityEngine.Social, UnityEngine.SocialPlatforms): the social API
// routes to the active platform. Without one (no sign-in service on this machine) authentication
// fails; a platform such as the Play Games stand-in replaces it with Activate.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
        string userName { get; }
        string id { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    internal sealed class NoPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser => this;
        public void Authenticate(Action<bool> callback) { EngineLoop.Later(() => callback(false)); }
        public bool authenticated => false;
        public string userName => "";
        public string id => "";
        public void ReportScore(long score, string board, Action<bool> callback) { EngineLoop.Later(() => callback(false)); }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { EngineLoop.Later(() => callback(false)); }
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        static ISocialPlatform active;
        public static ISocialPlatform Active { get => active ?? (active = new NoPlatform()); set => active = value; }
        public static ILocalUser localUser => Active.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
        /// <summary>
        /// Reset is not part of Unity's Social; it drops whatever platform Activate set, so the
        /// next read of Active falls back to a new NoPlatform.
        /// </summary>
        internal static void Reset() { active = null; }
    }
}
