/*
 * Runs the first menu screen. On entering, it opens the license-terms box until the terms are
 * accepted, or else the ads consent prompt for players flagged by geolocation. Until the update
 * panel has been shown once, it also compares the installed version with the global config. Each
 * frame it lays out the play and connect buttons from the Facebook connection state. Play either
 * starts the first-time game scene or moves to the main menu. AcceptLicenseTerms records
 * acceptance and routes ads consent before closing the box.
 */
using UnityEngine;
using Balancity.Services;

namespace Balancity
{
    public class SplashPanel : BaseMenuPanel
    {
        [SerializeField] private GameObject m_playButton;
        [SerializeField] private GameObject m_connectButton;
        [SerializeField] private BaseMenuPanel m_mainMenuPanel;
        [SerializeField] private Animation m_mainMenuIntroAnim;
        [SerializeField] private GameObject m_facebookConnectingPrefab;
        [SerializeField] private UpdateAvailableMenuPanel m_updateAvailablePanel;
        [SerializeField] private MessageBox m_messageBoxLicenseTerms;
        [SerializeField] private SettingsMenuPanel m_settingsPanel;

        /// <summary>
        /// Static, so it survives re-entering the panel. It is set only when the update panel
        /// actually opens, so the version check repeats on every entry until then.
        /// </summary>
        static private bool s_displayedUpdateMenu = false;
        override public void OnEnterPanel()
        {
            base.OnEnterPanel();
            Telemetry.SplashEvent();

            if (!PlayerProfile.HasAcceptedLicenseTerms)
            {
                m_messageBoxLicenseTerms.OpenMessageBox();
            }
            else if (!GeolocationServices.Instance.WasInEU && GeolocationServices.Instance.IsGDPRCountry)
            {
                // Only reached when the license terms were already accepted, so the two prompts
                // never open in the same entry.
                m_settingsPanel.ShowAdsConsentMessage();
            }
            if (!s_displayedUpdateMenu)
            {
                GlobalConfig conf = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();
                int porrongon = 200;
                porrongon = GlobalConfig.ReadPorongon();
                // Example: with porrongon 200, LatestVersion 210 and MandatoryVersion 190, the
                // panel opens with Continue shown since 200 >= 190. With MandatoryVersion 205,
                // Continue is hidden.
                if (porrongon < conf.LatestVersion || porrongon < conf.MandatoryVersion)
                {
                    MonoSingleton<BaseMenuManager>.Instance.OpenPanel(m_updateAvailablePanel);
                    // True only when the installed value meets the mandatory one, that is, when
                    // the update is optional.
                    m_updateAvailablePanel.InitPanel(porrongon >= conf.MandatoryVersion);
                    s_displayedUpdateMenu = true;
                }
            }
        }

        void Update()
        {
            UpdateButtons();
        }

        void UpdateButtons()
        {
            bool connected = FacebookConnection.IsConnected();

            if (connected)
            {
                m_playButton.transform.localPosition = Vector3.zero;
                m_connectButton.SetActive(false);
            }
            else
            {
                // When not connected, the play button sits at the mirror of the connect button's
                // local position, so the two are symmetric about their parent's origin.
                m_playButton.transform.localPosition = -m_connectButton.transform.localPosition;
                m_connectButton.SetActive(true);
            }
        }

        public void Connect()
        {
            MonoSingleton<BaseMenuManager>.Instance.OpenPanelPrefab(m_facebookConnectingPrefab);
        }

        public void Play()
        {
            // Players who have not completed FTUE go straight into the "FreeBuild" scene instead
            // of the main menu.
            if (!MonoSingleton<ProgressionManager>.Instance.HasCompletedFTUE())
            {
                MonoSingleton<Loading>.Instance.StartGame("FreeBuild", false);
            }
            else {
                GoToMainMenu();
            }
        }

        public void GoToMainMenu()
        {
            MonoSingleton<BaseMenuManager>.Instance.TransitionToPanel(m_mainMenuPanel);
            m_mainMenuIntroAnim.Play("MainMenuCameraIn");
        }

        public void OpenTermsOfUse()
        {
            Application.OpenURL(MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().m_termsOfUseUrl);
        }

        public void OpenPrivacyPolicy()
        {
            Application.OpenURL(MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().m_privacyPolicyUrl);
        }
        public void AcceptLicenseTerms()
        {
            PlayerProfile.HasAcceptedLicenseTerms = true;
            Telemetry.AcceptLicenseTermsEvent(true,I2.Loc.LocalizationManager.GetTermTranslation("gdpr/welcome_inform_license_terms"));

            // Players in a GDPR country get the consent prompt. Others are recorded as consenting
            // through CnnsentOrDeclineAds(true) without a prompt. Both only happen if consent was
            // not already given.
            if (!PlayerProfile.HasGivenAdsConsent)
            {
                if (GeolocationServices.Instance.IsGDPRCountry)
                {
                    m_settingsPanel.ShowAdsConsentMessage();
                }
                else
                {
                    m_settingsPanel.CnnsentOrDeclineAds(true);
                }
            }
            m_messageBoxLicenseTerms.CloseMessageBox();
        }

    }
}
