// Stand-in for the Facebook SDK (Facebook.Unity, a sign-in and social service): Init, login and
// Graph calls answer on a later frame (two frames on, as a network round trip). Login succeeds for
// a local user; the Graph answers "/me" and "/me/friends" with real JSON built from the friends a
// test added through FB.StandIn (none by default).
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IGraphResult
    {
        public Result(string raw, string error, AccessToken token) { RawResult = raw; Error = error; AccessToken = token; }
        public string Error { get; }
        public string RawResult { get; }
        public AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = permissions?.ToList() ?? new List<string>();
            TokenString = "local-token-" + Guid.NewGuid().ToString("N");
        }
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; }
        public string TokenString { get; }
        public IEnumerable<string> Permissions { get; }
    }

    public static class FB
    {
        static readonly List<KeyValuePair<string, string>> friends = new List<KeyValuePair<string, string>>();
        static string userId, userName;

        static FB() { EngineLoop.resetHooks.Add(Reset); Reset(); }

        static void Reset() { IsInitialized = false; AccessToken.CurrentAccessToken = null; friends.Clear(); userId = "100000000000001"; userName = "Local User"; }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// onHideUnity and authResponse are ignored in this stub, whereas the Facebook SDK calls
        /// onHideUnity when the game is hidden or shown.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Later(() => { IsInitialized = true; onInitComplete?.Invoke(); });
        }

        /// <summary>
        /// Here this only checks Init, whereas the Facebook SDK also logs an app activation event.
        /// </summary>
        public static void ActivateApp() { CheckInit(); }

        /// <summary>
        /// In this stub login always succeeds and grants every permission asked for, with no
        /// dialog; the Facebook SDK shows a login dialog that the user can cancel or use to decline
        /// permissions.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            CheckInit();
            Later(() =>
            {
                var token = new AccessToken(userId, permissions);
                AccessToken.CurrentAccessToken = token;
                string raw = Json.Serialize(new Dictionary<string, object>
                {
                    { "user_id", token.UserId }, { "access_token", token.TokenString }, { "granted_permissions", token.Permissions.Cast<object>().ToList() }
                });
                callback?.Invoke(new Result(raw, null, token));
            });
        }

        public static void LogOut() { CheckInit(); AccessToken.CurrentAccessToken = null; }

        /// <summary>
        /// formData is ignored here, and only GET on the current user or on its friends is
        /// answered, while the Graph API serves many other paths and methods.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            CheckInit();
            Later(() =>
            {
                object answer = Graph(query, method, out string error, out int code);
                string raw = Json.Serialize(error == null ? answer
                    : new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", error }, { "type", "OAuthException" }, { "code", code } } } });
                callback?.Invoke(new Result(raw, error, null));
            });
        }

        static object Graph(string query, HttpMethod method, out string error, out int code)
        {
            error = null; code = 0;
            string[] parts = (query ?? "").TrimStart('/').Split(new[] { '?' }, 2);
            string[] path = parts[0].Split('/');
            string fieldList = parts.Length > 1 ? parts[1].Split('&').Where(p => p.StartsWith("fields=")).Select(p => Uri.UnescapeDataString(p.Substring(7))).FirstOrDefault() : null;
            string[] fields = (fieldList ?? "id,name").Split(',');
            if (!IsLoggedIn) { error = "An active access token must be used to query information about the current user."; code = 2500; return null; }
            if (method != HttpMethod.GET || (path[0] != "me" && path[0] != userId) || path.Length > 2 || path.Length == 2 && path[1] != "friends")
            {
                error = "Unsupported " + method.ToString().ToLowerInvariant() + " request."; code = 100; return null;
            }
            if (path.Length == 1) return User(userId, userName, fields);
            return new Dictionary<string, object>
            {
                { "data", friends.Select(f => (object)User(f.Key, f.Value, fields)).ToList() },
                { "summary", new Dictionary<string, object> { { "total_count", friends.Count } } }
            };
        }

        static Dictionary<string, object> User(string id, string name, string[] fields)
        {
            var d = new Dictionary<string, object>();
            if (fields.Contains("id")) d["id"] = id;
            if (fields.Contains("name")) d["name"] = name;
            return d;
        }

        static void CheckInit()
        {
            if (!IsInitialized) throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
        }

        static void Later(Action a) { EngineLoop.Later(() => EngineLoop.Later(a)); }

        /// <summary>Stand-in control (not Facebook API): the local user and the friends who use the app.</summary>
        public static class StandIn
        {
            public static string UserId { get => userId; set => userId = value; }
            public static string UserName { get => userName; set => userName = value; }
            public static void AddFriend(string id, string name) { friends.Add(new KeyValuePair<string, string>(id, name)); }
            public static void RemoveFriend(string id) { friends.RemoveAll(f => f.Key == id); }
        }
    }
}
