/*
 * Pause menu built on the settings panel. It adds resume, restart and return-to-main-menu actions.
 * Restart and main menu both stop powerups, close every panel and may show an ad before loading a
 * scene.
 */
using UnityEngine;
using Balancity.Services;

namespace Balancity
{
    public class PauseMenuPanel : SettingsMenuPanel
    {
        [SerializeField]
        private GameObject m_buttonMainMenu;

        [SerializeField]
        private MessageBox m_mainMenuConfirmMessageBox;

        const string pauseInterstitialAdZoneName = "pauseInterstitial";
        const string pauseVideoAdZoneName = "pauseVideo";
        public override void OnEnterPanel()
        {
            // The main menu button becomes clickable only after the FTUE has been completed.
            m_buttonMainMenu.GetComponent<UnityEngine.UI.Button>().interactable = ProgressionManager.Instance.HasCompletedFTUE();
            base.OnEnterPanel();
        }

        public void UnPause()
        {
            ClosePanel();
        }

        public void RestartGame()
        {
            Telemetry.RestartGame();
            ShowPauseMenuAd();
            PowerupMgr.Instance.StopAllPowerups();
            BaseMenuManager.Instance.CloseAllPanels();
            // The auto-save is deleted before the scene reloads.
            GameState.DeleteAutoSave();
            Loading.Instance.ReloadScene();
        }

        public void OnMainMenuButton()
        {
            // Free build levels leave at once. Other levels first ask for confirmation through the
            // message box.
            if(LevelConfig.Instance.IsFreeBuildLevel)
            {
                GotoMainMenu();
            }
            else
            {
                m_mainMenuConfirmMessageBox.OpenMessageBox();
            }
        }

        public void GotoMainMenu()
        {
            Telemetry.ExitGame();
            ShowPauseMenuAd();
            PowerupMgr.Instance.StopAllPowerups();
            BaseMenuManager.Instance.CloseAllPanels();
            Loading.Instance.LoadMainMenu();
        }

        private void ShowPauseMenuAd()
        {
            ProgressionManager progressionManager = ProgressionManager.Instance;

            // A player holding a no-ads token sees nothing, and the counter is left unchanged.
            if (progressionManager.HasNoAdsToken())
                return;

            bool isVideo = false;

            int counter = progressionManager.GetGameOverAdsCounter();
            counter += 1;

            // Each call raises the shared counter. Once it exceeds the configured ratio, it resets
            // and the video zone is used. With a ratio of 3, the stored counter goes 1, 2, 3 with
            // interstitials, and the fourth call picks video and stores 0.
            if (counter > progressionManager.GetGlobalConfig().GameOverInterstitialAdsPerVideo)
            {
                counter = 0;
                isVideo = true;
            }

            ProgressionManager.Instance.SetGameOverAdsCounter(counter);

            string zoneName = isVideo ? pauseVideoAdZoneName : pauseInterstitialAdZoneName;
            
            // Both zones are shown with the interstitial ad type, and only when the ad is ready.
            // The counter has advanced either way.
            if (Ads.IsReady(Ads.AdType.Interstitial, zoneName))
                Ads.Show(Ads.AdType.Interstitial, zoneName);
        }
    }
}
