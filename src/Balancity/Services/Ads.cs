using System;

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

        public static bool IsReady(AdType type, string zone)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// onFinished gets true when a rewarded video was watched to the end.
        /// </summary>
        public static void Show(AdType type, string zone, Action<bool> onFinished = null)
        {
            throw new System.NotImplementedException();
        }

        public static bool CanUseVideoAdAgain()
        {
            throw new System.NotImplementedException();
        }

        public static void SaveUseVideoAdTime()
        {
            throw new System.NotImplementedException();
        }
    }
}
