using System;
using Facebook.Unity;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// The game's wrapper over the Facebook SDK: login, and a friend's picture and name. The SDK
    /// is initialized at boot (Boot), which brings back a login kept on the device.
    /// </summary>
    public static class FacebookConnection
    {
        public static bool IsConnected()
        {
            return FB.IsInitialized && FB.IsLoggedIn;
        }

        public static void Login(Action<bool> done)
        {
            if (!FB.IsInitialized)
            {
                FB.Init(() => Login(done));
                return;
            }
            FB.LogInWithReadPermissions(new[] { "public_profile", "user_friends" }, result =>
            {
                bool success = string.IsNullOrEmpty(result.Error) && !result.Cancelled && FB.IsLoggedIn;
                if (success)
                {
                    // The online back end links the player to the account, for friends' heights.
                    Services.OnlineServices.LinkFacebook(AccessToken.CurrentAccessToken.UserId);
                }
                done(success);
            });
        }

        /// <summary>
        /// Answers null when there is no picture.
        /// </summary>
        public static void GetProfiePicture(string facebookId, Action<Sprite> done)
        {
            FB.API("/" + facebookId + "/picture?type=square&width=128&height=128", HttpMethod.GET, result =>
            {
                Texture2D texture = string.IsNullOrEmpty(result.Error) ? result.Texture : null;
                done(texture == null ? null : Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
            });
        }

        /// <summary>
        /// Answers null when there is no name.
        /// </summary>
        public static void GetProfieName(string facebookId, Action<string> done)
        {
            FB.API("/" + facebookId + "?fields=name", HttpMethod.GET, result =>
            {
                object name = null;
                if (string.IsNullOrEmpty(result.Error) && result.ResultDictionary != null)
                {
                    result.ResultDictionary.TryGetValue("name", out name);
                }
                done(name as string);
            });
        }
    }
}
