// Stand-in for the Google Play Games plugin (GooglePlayGames): PlayGamesPlatform becomes the
// Social back end on Activate and forwards to the Social stand-in's local platform, so it signs
// in the same local player at once and keeps achievements in memory; SignOut signs that player
// out.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform s_instance;

        private PlayGamesPlatform()
        {
        }

        /// <summary>
        /// Made on first use.
        /// </summary>
        public static PlayGamesPlatform Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new PlayGamesPlatform();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// The configuration changes nothing here.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        /// <summary>
        /// Makes Play Games the Social API back end.
        /// </summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser
        {
            get
            {
                return Social.StandInLocal.localUser;
            }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Social.StandInLocal.ReportProgress(achievementID, progress, callback);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            Social.StandInLocal.LoadAchievements(callback);
        }

        public void ShowAchievementsUI()
        {
            Social.StandInLocal.ShowAchievementsUI();
        }

        public void SignOut()
        {
            Social.StandInLocal.SignOutLocalUser();
        }
    }
}
