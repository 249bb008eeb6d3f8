// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a sign-in stand-in that logs in a
// local player at once; the Graph API knows only that player's name: no friends, no pictures.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public class AccessToken
    {
        internal AccessToken(string userId)
        {
            UserId = userId;
        }

        /// <summary>
        /// The token of the logged-in player, or null.
        /// </summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; private set; }
    }

    public static class FB
    {
        public const string LocalUserId = "local";
        public const string LocalUserName = "Player";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get
            {
                return AccessToken.CurrentAccessToken != null;
            }
        }

        /// <summary>
        /// Initializes at once and calls onInitComplete.
        /// </summary>
        public static void Init(Action onInitComplete = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>
        /// Logs the local player in at once (user id "local"); answers an error before Init.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LoginResult result;
            if (!IsInitialized)
            {
                result = new LoginResult("FB.Init() has not been called");
            }
            else
            {
                AccessToken.CurrentAccessToken = new AccessToken(LocalUserId);
                result = new LoginResult(null);
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// Answers at once. "/{id}/picture..." → no texture, Error "no picture";
        /// "/{id}?fields=name" → {"id", "name"} for the logged-in local player ("me" or "local"),
        /// else Error "not found".
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            GraphResult result = Answer(query ?? string.Empty);
            if (callback != null)
            {
                callback(result);
            }
        }

        private static GraphResult Answer(string query)
        {
            string path = query;
            string queryString = string.Empty;
            int questionMark = query.IndexOf('?');
            if (questionMark >= 0)
            {
                path = query.Substring(0, questionMark);
                queryString = query.Substring(questionMark + 1);
            }
            string[] segments = path.Trim('/').Split('/');

            if (segments.Length >= 2 && segments[1] == "picture")
            {
                return new GraphResult("no picture", null);
            }
            if (segments.Length == 1 && HasNameField(queryString))
            {
                string id = segments[0];
                if (IsLoggedIn && (id == "me" || id == AccessToken.CurrentAccessToken.UserId))
                {
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    dictionary["id"] = AccessToken.CurrentAccessToken.UserId;
                    dictionary["name"] = LocalUserName;
                    return new GraphResult(null, dictionary);
                }
            }
            return new GraphResult("not found", null);
        }

        private static bool HasNameField(string queryString)
        {
            foreach (string part in queryString.Split('&'))
            {
                if (part.StartsWith("fields=", StringComparison.Ordinal))
                {
                    foreach (string field in Uri.UnescapeDataString(part.Substring("fields=".Length)).Split(','))
                    {
                        if (field.Trim() == "name")
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    internal class LoginResult : ILoginResult
    {
        public LoginResult(string error)
        {
            Error = error;
            ResultDictionary = new Dictionary<string, object>();
        }

        public string Error { get; private set; }
        public bool Cancelled { get { return false; } }
        public IDictionary<string, object> ResultDictionary { get; private set; }
    }

    internal class GraphResult : IGraphResult
    {
        public GraphResult(string error, IDictionary<string, object> resultDictionary)
        {
            Error = error;
            ResultDictionary = resultDictionary ?? new Dictionary<string, object>();
        }

        public string Error { get; private set; }
        public bool Cancelled { get { return false; } }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public Texture2D Texture { get { return null; } }
    }
}
