// Stand-in for Unity's Social API (UnityEngine.Social): forwards to the active platform, by
// default the local stand-in platform; GooglePlayGames' PlayGamesPlatform.Activate sets itself
// active and shares the same local player and achievements.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static readonly Local s_local = new Local();
        private static ISocialPlatform s_active = s_local;

        /// <summary>
        /// Setting null goes back to the local platform.
        /// </summary>
        public static ISocialPlatform Active
        {
            get
            {
                return s_active;
            }
            set
            {
                s_active = value ?? s_local;
            }
        }

        public static ILocalUser localUser
        {
            get
            {
                return Active.localUser;
            }
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            Active.LoadAchievements(callback);
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }

        /// <summary>
        /// The one local platform every stand-in platform shares.
        /// </summary>
        internal static Local StandInLocal
        {
            get
            {
                return s_local;
            }
        }
    }
}
