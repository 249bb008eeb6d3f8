using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Balancity.Services
{
    /// <summary>
    /// The game's wrapper over the ads SDK: interstitials and videos by zone, and the cooldown
    /// between rewarded videos.
    /// </summary>
    public static class Ads
    {
        public enum AdType
        {
            Interstitial,
            Video,
            RewardedVideo
        }

        private const string LastVideoAdTimeKey = "LastVideoAdTime";

        /// <summary>
        /// Each zone is a placement of the ads SDK.
        /// </summary>
        public static bool IsReady(AdType type, string zone)
        {
            return Advertisement.IsReady(zone);
        }

        /// <summary>
        /// onFinished gets true when a rewarded video was watched to the end.
        /// </summary>
        public static void Show(AdType type, string zone, Action<bool> onFinished = null)
        {
            ShowOptions options = new ShowOptions();
            options.resultCallback = result =>
            {
                if (onFinished != null)
                {
                    onFinished(result == ShowResult.Finished);
                }
            };
            Advertisement.Show(zone, options);
        }

        /// <summary>
        /// The cooldown since the last rewarded video, in minutes: VideoAdInterval in a level,
        /// ChallengeVideoAdInterval in the menus, where videos unlock challenges and scenarios.
        /// </summary>
        public static bool CanUseVideoAdAgain()
        {
            string saved = PlayerPrefs.GetString(LastVideoAdTimeKey, "");
            if (saved.Length == 0)
            {
                return true;
            }
            GlobalConfig config = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();
            int minutes = MonoSingleton<LevelConfig>.HasInstance() ? config.VideoAdInterval : config.ChallengeVideoAdInterval;
            DateTime last = new DateTime(long.Parse(saved, CultureInfo.InvariantCulture), DateTimeKind.Utc);
            return DateTime.UtcNow >= last.AddMinutes(minutes);
        }

        public static void SaveUseVideoAdTime()
        {
            PlayerPrefs.SetString(LastVideoAdTimeKey, DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
        }
    }
}
