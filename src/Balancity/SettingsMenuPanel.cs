using UnityEngine;
using UnityEngine.Advertisements;

namespace Balancity
{
    /// <summary>
    /// Settings panel, also the base of the pause menu: music and sound switches, and the GDPR
    /// ads consent prompt.
    /// </summary>
    public class SettingsMenuPanel : BaseMenuPanel
    {
        [SerializeField]
        private MessageBox m_adsConsentMessageBox;

        [SerializeField]
        private GameObject m_musicOffIcon;

        [SerializeField]
        private GameObject m_soundOffIcon;

        public override void OnEnterPanel()
        {
            base.OnEnterPanel();
            UpdateAudioIcons();
        }

        public void ToggleMusic()
        {
            MonoSingleton<AudioManager>.Instance.MusicEnabled = !MonoSingleton<AudioManager>.Instance.MusicEnabled;
            UpdateAudioIcons();
        }

        public void ToggleSoundFx()
        {
            MonoSingleton<AudioManager>.Instance.SoundFxEnabled = !MonoSingleton<AudioManager>.Instance.SoundFxEnabled;
            UpdateAudioIcons();
        }

        private void UpdateAudioIcons()
        {
            m_musicOffIcon.SetActive(!MonoSingleton<AudioManager>.Instance.MusicEnabled);
            m_soundOffIcon.SetActive(!MonoSingleton<AudioManager>.Instance.SoundFxEnabled);
        }

        /// <summary>
        /// Opens the GDPR ads consent prompt; its buttons answer through CnnsentOrDeclineAds.
        /// </summary>
        public void ShowAdsConsentMessage()
        {
            m_adsConsentMessageBox.OpenMessageBox();
        }

        /// <summary>
        /// Stores the player's answer, passes it to the ads service and closes the prompt.
        /// </summary>
        public void CnnsentOrDeclineAds(bool consent)
        {
            PlayerProfile.HasGivenAdsConsent = consent;
            MetaData gdprMetaData = new MetaData("gdpr");
            gdprMetaData.Set("consent", consent ? "true" : "false");
            Advertisement.SetMetaData(gdprMetaData);
            if (m_adsConsentMessageBox.Panel != null && m_adsConsentMessageBox.Panel.gameObject.activeSelf)
            {
                m_adsConsentMessageBox.CloseMessageBox();
            }
        }
    }
}
