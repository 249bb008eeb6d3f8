/*
 * Wraps Google Play Games sign-in behind Unity's Social API and holds the single shared GameStore
 * instance. Init must run first: it activates the platform with saved games enabled and only then
 * sets sInitialized, which gates Connected, Username, SignIn and SignOut. Connected needs both
 * that flag and an authenticated local user, and CanDoCloudStorage just reports it.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;

using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

namespace Balancity.Services
{
    internal class GameServices
    {
        private static bool sInitialized = false;


        /// <summary>
        /// Created at type initialization, so GameStore is never null here, but its purchasing
        /// setup still waits for InitializePurchasing.
        /// </summary>
        static GameStore s_gameStore = new GameStore();

        public static bool Connected
        {
            get
            {
                return sInitialized && Social.localUser.authenticated;
            }
        }

        public static string Username
        {
            get
            {
                if (!sInitialized)
                {
                    return string.Empty;
                }
                return Social.localUser.userName;
            }
        }

        public static bool CanDoCloudStorage()
        {
            return Connected;
        }

        public static void Init()
        {
            StartGooglePlayServices();

            sInitialized = true;
        }

        private static void StartGooglePlayServices()
        {
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
                .EnableSavedGames()
                .Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();
        }

        /// <summary>
        /// Invokes the callback with false before Init and with true at once when already
        /// connected; otherwise authentication runs asynchronously, and on success
        /// ProgressionManager is notified before the callback so its login handling happens first.
        /// </summary>
        public static void SignIn(Action<bool> callback)
        {
            if (!sInitialized)
            {
                if (callback != null)
                {
                    callback.Invoke(false);
                }
                return;
            }

            if (Connected)
            {
                if (callback != null)
                {
                    callback.Invoke(true);
                }
                return;
            }

            Social.localUser.Authenticate(
                (bool success) =>
                {
                    if (success)
                    {
                        MonoSingleton<ProgressionManager>.Instance.OnSocialLogin();
                    }

                    if (callback != null)
                    {
                        callback.Invoke(success);
                    }
                }
            );
        }

        public static void SignOut()
        {
            if (!sInitialized)
            {
                return;
            }

            PlayGamesPlatform.Instance.SignOut();
        }

        public static GameStore GameStore
        {
            get { return s_gameStore; }
        }

    }
}
