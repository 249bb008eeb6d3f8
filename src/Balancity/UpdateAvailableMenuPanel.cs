/*
 * Provides the update prompt opened by SplashPanel. InitPanel decides whether Continue is shown,
 * OpenUpdate opens the configured update URL, and PressContinue closes the panel only when
 * continuing is allowed.
 */
using UnityEngine;
using Balancity;

namespace Balancity
{
    public class UpdateAvailableMenuPanel : BaseMenuPanel
    {

        public GameObject m_continue_button;
        bool m_continue;

        public void InitPanel(bool bShowContinue)
        {
            m_continue = bShowContinue;
            m_continue_button.SetActive(m_continue);
        }

        public void OpenUpdate()
        {
            Application.OpenURL(MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetStoreConfig().m_googlePlayUpdateUrl);
        }

        public void PressContinue()
        {
            // When the update is mandatory m_continue is false, so this does nothing.
            if (m_continue)
            {
                MonoSingleton<BaseMenuManager>.Instance.ClosePanel(this);
            }
        }
    }
}
