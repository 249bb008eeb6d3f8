// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a sign-in stand-in that logs in a
// local player at once. The login is kept, as on the device, in facebook_login.txt under
// Application.persistentDataPath (the player's user id), and Init reads it back. The player's
// friends are those listed in facebook_friends.json under Application.persistentDataPath (no
// file: no friends), read on each call; the Graph API answers, while logged in, the player's
// friends and the name and a blank picture of the player and of each friend.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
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

        const string FriendsFileName = "facebook_friends.json";
        const string LoginFileName = "facebook_login.txt";

        // The blank picture's size, that of the Graph's square picture.
        const int PictureSize = 50;

        class Friend
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }

        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get
            {
                return AccessToken.CurrentAccessToken != null;
            }
        }

        /// <summary>
        /// Initializes at once, with the login kept on the device if any, and calls
        /// onInitComplete.
        /// </summary>
        public static void Init(Action onInitComplete = null)
        {
            IsInitialized = true;
            string login = Path.Combine(Application.persistentDataPath, LoginFileName);
            if (File.Exists(login))
            {
                AccessToken.CurrentAccessToken = new AccessToken(File.ReadAllText(login));
            }
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>
        /// Logs the local player in at once (user id "local") and keeps the login; answers an
        /// error before Init.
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
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(Path.Combine(Application.persistentDataPath, LoginFileName), LocalUserId);
                result = new LoginResult(null);
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// Answers at once, while logged in: "/{id}/friends" of the player ("me" or "local") →
        /// {"data": [{"id", "name"}, …]}; "/{id}/picture..." of the player or a friend → a blank
        /// texture; "/{id}?fields=name" of the player or a friend → {"id", "name"}; else Error
        /// "not found".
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
            if (!IsLoggedIn)
            {
                return new GraphResult("not found", null);
            }

            string id = segments[0] == "me" ? AccessToken.CurrentAccessToken.UserId : segments[0];
            List<Friend> friends = ReadFriends();
            Friend known = friends.Find(f => f.Id == id);
            string name = id == AccessToken.CurrentAccessToken.UserId ? LocalUserName : known != null ? known.Name : null;

            if (segments.Length == 2 && segments[1] == "friends" && id == AccessToken.CurrentAccessToken.UserId)
            {
                List<object> data = new List<object>();
                foreach (Friend friend in friends)
                {
                    data.Add(new Dictionary<string, object> { { "id", friend.Id }, { "name", friend.Name } });
                }
                return new GraphResult(null, new Dictionary<string, object> { { "data", data } });
            }
            if (segments.Length == 2 && segments[1] == "picture" && name != null)
            {
                return new GraphResult(null, null, new Texture2D(PictureSize, PictureSize));
            }
            if (segments.Length == 1 && HasNameField(queryString) && name != null)
            {
                return new GraphResult(null, new Dictionary<string, object> { { "id", id }, { "name", name } });
            }
            return new GraphResult("not found", null);
        }

        private static List<Friend> ReadFriends()
        {
            string path = Path.Combine(Application.persistentDataPath, FriendsFileName);
            return File.Exists(path) ? JsonSerializer.Deserialize<List<Friend>>(File.ReadAllText(path), s_options) : new List<Friend>();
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
        public GraphResult(string error, IDictionary<string, object> resultDictionary, Texture2D texture = null)
        {
            Error = error;
            ResultDictionary = resultDictionary ?? new Dictionary<string, object>();
            Texture = texture;
        }

        public string Error { get; private set; }
        public bool Cancelled { get { return false; } }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public Texture2D Texture { get; private set; }
    }
}
