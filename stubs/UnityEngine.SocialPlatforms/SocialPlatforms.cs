// Stand-in for Unity's Social API (UnityEngine.SocialPlatforms): the platform interfaces and a
// local platform that signs in a local player at once, keeps reported achievement progress in
// memory, reads it back in LoadAchievements, and prints it in ShowAchievementsUI.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
    }

    /// <summary>
    /// The default platform: one local player and achievements kept in memory.
    /// </summary>
    public class Local : ISocialPlatform
    {
        public const string LocalUserName = "Player";

        private readonly LocalPlayer m_localUser = new LocalPlayer();
        private readonly List<LocalAchievement> m_achievements = new List<LocalAchievement>();

        public ILocalUser localUser
        {
            get
            {
                return m_localUser;
            }
        }

        /// <summary>
        /// Keeps the highest progress reported for the id (100 or more completes it); answers
        /// false while the player is not signed in.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!m_localUser.authenticated || string.IsNullOrEmpty(achievementID))
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }

            LocalAchievement achievement = Find(achievementID);
            if (achievement == null)
            {
                achievement = new LocalAchievement(achievementID, 0.0d);
                m_achievements.Add(achievement);
            }
            double clamped = Math.Min(100.0d, Math.Max(0.0d, progress));
            if (clamped > achievement.percentCompleted)
            {
                achievement.percentCompleted = clamped;
            }
            if (callback != null)
            {
                callback(true);
            }
        }

        /// <summary>
        /// Copies of the achievements reported so far (none while not signed in).
        /// </summary>
        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            if (callback == null)
            {
                return;
            }
            if (!m_localUser.authenticated)
            {
                callback(new IAchievement[0]);
                return;
            }
            IAchievement[] result = new IAchievement[m_achievements.Count];
            for (int i = 0; i < m_achievements.Count; i++)
            {
                result[i] = new LocalAchievement(m_achievements[i].id, m_achievements[i].percentCompleted);
            }
            callback(result);
        }

        public void ShowAchievementsUI()
        {
            if (!m_localUser.authenticated)
            {
                Console.WriteLine("[Achievements] not signed in");
                return;
            }
            Console.WriteLine("[Achievements] " + m_achievements.Count + " reported");
            foreach (LocalAchievement achievement in m_achievements)
            {
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[Achievements] {0}: {1:0.##}%{2}",
                    achievement.id, achievement.percentCompleted, achievement.completed ? " (completed)" : ""));
            }
        }

        internal void SignOutLocalUser()
        {
            m_localUser.SignOut();
        }

        private LocalAchievement Find(string achievementID)
        {
            foreach (LocalAchievement achievement in m_achievements)
            {
                if (achievement.id == achievementID)
                {
                    return achievement;
                }
            }
            return null;
        }
    }

    internal class LocalPlayer : ILocalUser
    {
        private bool m_authenticated;

        public string userName
        {
            get
            {
                return m_authenticated ? Local.LocalUserName : string.Empty;
            }
        }

        public bool authenticated
        {
            get
            {
                return m_authenticated;
            }
        }

        /// <summary>
        /// Signs the local player in at once.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            m_authenticated = true;
            if (callback != null)
            {
                callback(true);
            }
        }

        internal void SignOut()
        {
            m_authenticated = false;
        }
    }

    internal class LocalAchievement : IAchievement
    {
        public LocalAchievement(string id, double percentCompleted)
        {
            this.id = id;
            this.percentCompleted = percentCompleted;
        }

        public string id { get; set; }
        public double percentCompleted { get; set; }

        public bool completed
        {
            get
            {
                return percentCompleted >= 100.0d;
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    /// <summary>
    /// Holds the namespace the game imports; nothing in it is used.
    /// </summary>
    internal static class GameCenterPlaceholder
    {
    }
}
