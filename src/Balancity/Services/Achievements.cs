/*
 * Reports, displays and loads achievement progress through Unity's Social API, and every call
 * first checks GameServices.Connected and returns silently when the player isn't signed in.
 * Progress goes out as a percentage and comes back as a map from achievement ID to percent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;

namespace Balancity.Services
{

    public class Achievements
    {
        static void AchievementCallback(bool result)
        {
        }

        /// <summary>
        /// Reports a percentage: 3 of 4 steps sends 75, and any steps at or above m_stepsToGet send
        /// 100, which also keeps a zero m_stepsToGet with non-negative steps from reaching the
        /// division.
        /// </summary>
        public static void Update(Achievement achievement, int steps)
        {
            if (!GameServices.Connected)
            {
                return;
            }
            if (steps >= achievement.m_stepsToGet)
            {
                Social.ReportProgress(achievement.ID, 100.0d, AchievementCallback);
            }
            else
            {
                Social.ReportProgress(achievement.ID, (double)steps / achievement.m_stepsToGet * 100.0d, AchievementCallback);
            }
        }

        public static void ShowSystemUI()
        {
            if (!GameServices.Connected)
            {
                return;
            }
            Social.ShowAchievementsUI();
        }

        /// <summary>
        /// When not connected the callback is never invoked, so a caller waiting on it gets no
        /// answer.
        /// </summary>
        public static void LoadAll(Action<Dictionary<string, double>> callback)
        {
            if (!GameServices.Connected)
            {
                return;
            }

            Social.LoadAchievements(achievements =>
            {
                Dictionary<string, double> achievementsProgressInPercent = new Dictionary<string, double>();
                foreach (var achievement in achievements)
                {
                    achievementsProgressInPercent[achievement.id] = achievement.completed ? 100.0d : achievement.percentCompleted;
                }
                callback.Invoke(achievementsProgressInPercent);
            });

        }
    }
}
