/*
 * Runs the game-over screen. On entering, it enables the rewind options from MainLoop and
 * progression data, showing the rewind-powerup button when the player owns any and otherwise the
 * coin button with its cost. Rewind can be paid with coins, with a powerup, or by watching a
 * rewarded video, and each path ends in MainLoop.RestoreRewind. Going to the main menu or retrying
 * first calls ShowGameOverAd, which alternates interstitial and video ads using a saved counter.
 */
using UnityEngine;
using UnityEngine.UI;
using Balancity.Services;

namespace Balancity
{
    public class TallyScreenPanel : BaseMenuPanel
    {
        [Header("UI Components")]
        public Button m_rewindCoinsButton;
        public Button m_rewindVideoButton;
        public Button m_rewindPowerupButton;
        public Text m_rewindCostsText;
        public Text m_rewindPowerupAmount;

        const string gameOverRewindAdZoneName = "gameOverRewind";
        const string gameOverInterstitialAdZoneName = "gameOverInterstitial";
        const string gameOverVideoAdZoneName = "gameOverVideo";

        /// <summary>
        /// Cached in OnEnterPanel. The rewind methods use these fields, so they depend on the panel
        /// having been entered first.
        /// </summary>
        ProgressionManager m_progression;
        MainLoop m_mainLoop;
        public HudGoalDescription m_goalDescriptionTemplate;

        override public void OnEnterPanel()
        {
            base.OnEnterPanel();
            m_progression = MonoSingleton<ProgressionManager>.Instance;
            m_mainLoop = MonoSingleton<MainLoop>.Instance;
            bool canRewind = m_mainLoop.CanRewind();
            m_rewindCoinsButton.interactable = canRewind;
            m_rewindPowerupButton.interactable = canRewind;
            // The video option also needs the progression check on video reuse and a ready
            // rewarded ad in the rewind zone.
            m_rewindVideoButton.interactable = canRewind && m_progression.CanUseVideoAdAgain() && Ads.IsReady(Ads.AdType.RewardedVideo, gameOverRewindAdZoneName);

            m_rewindCostsText.text = m_progression.GetGlobalConfig().GetStoreConfig().m_rewindCost.ToString();
            int rewindPowerupAmount = m_progression.GetPowerupCount(Powerup.EPowerupType.Rewind);
            // Example: with 2 rewind powerups the text shows "2" and the coin button is hidden in
            // favour of the powerup button.
            if (rewindPowerupAmount > 0)
            {
                m_rewindPowerupAmount.text = rewindPowerupAmount.ToString();
                m_rewindCoinsButton.gameObject.SetActive(false);
                m_rewindPowerupButton.gameObject.SetActive(true);
            }
            else
            {
                m_rewindPowerupButton.gameObject.SetActive(false);
                m_rewindCoinsButton.gameObject.SetActive(true);
            }

            ShowMayorTip();
        }

        public static void ShowMayorTip()
        {
        }

        public static void ShowGameOverAd()
        {
            // A no-ads token skips both the ad and the counter update.
            if (MonoSingleton<ProgressionManager>.Instance.HasNoAdsToken())
                return;

            bool useVideo = false;
            int counter = MonoSingleton<ProgressionManager>.Instance.GetGameOverAdsCounter();
            // Example: with GameOverInterstitialAdsPerVideo 3, stored counters 0, 1 and 2 become
            // 1, 2 and 3 and give interstitials. A stored 3 becomes 4, resets to 0 and gives a
            // video, so three interstitials precede each video.
            if (++counter > MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GameOverInterstitialAdsPerVideo)
            {
                counter = 0;
                useVideo = true;
            }
            // The counter is saved even if the chosen ad turns out not to be ready, so a skipped
            // ad still counts toward the next video.
            MonoSingleton<ProgressionManager>.Instance.SetGameOverAdsCounter(counter);

            string zoneName = useVideo ? gameOverVideoAdZoneName : gameOverInterstitialAdZoneName;
            Ads.AdType type = useVideo ? Ads.AdType.Video : Ads.AdType.Interstitial;

            if (Ads.IsReady(type, zoneName))
            {
                Ads.Show(type, zoneName, null);
            }
        }

        /// <summary>
        /// Assumes the current menu manager is a HudMenuManager, because the as cast gives null for
        /// any other manager.
        /// </summary>
        public void ShowStoreDialog()
        {
            (MonoSingleton<BaseMenuManager>.Instance as HudMenuManager).OnAddCoins();
        }

        public void GoToMainMenu()
        {
            ShowGameOverAd();
            MonoSingleton<Loading>.Instance.LoadMainMenu();
        }

        public void RetryLevel()
        {
            Telemetry.RestartGame();
            ShowGameOverAd();
            MonoSingleton<PowerupMgr>.Instance.StopAllPowerups();
            MonoSingleton<BaseMenuManager>.Instance.CloseAllPanels();
            MonoSingleton<Loading>.Instance.ReloadScene();
        }

        public void Rewind()
        {
            int rewindCost = m_progression.GetGlobalConfig().GetStoreConfig().m_rewindCost;
            // Without enough credits, the store dialog opens instead and nothing is spent.
            if (m_progression.GetCreditsCount() >= rewindCost)
            {
                m_progression.UseCredits(rewindCost);
                Telemetry.TallyRewind(rewindCost);
                m_mainLoop.RestoreRewind();
            }
            else
            {
                ShowStoreDialog();
            }
        }

        public void UseRewindPowerup()
        {
            m_progression.UsePowerup(Powerup.EPowerupType.Rewind);
            m_mainLoop.IncrementPowerupsUsed();
            Telemetry.UsePowerup(Powerup.EPowerupType.Rewind.ToString());
            m_mainLoop.RestoreRewind();
        }

        public void RewindVideo()
        {
            Ads.Show(Ads.AdType.RewardedVideo, gameOverRewindAdZoneName, (result) =>
            {
                // The rewind only happens when the ad callback reports true, and the video use
                // time is saved before rewinding.
                if (result == true)
                {
                    Telemetry.TallyRewindVideo();
                    Ads.SaveUseVideoAdTime();
                    m_mainLoop.RestoreRewind();
                }
            });
        }

    }

}
