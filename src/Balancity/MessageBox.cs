/*
 * Wraps one configurable dialog. OpenMessageBox asks the menu manager to instantiate the panel
 * prefab, passes it the serialized Definition, then opens it. CloseMessageBox hands the same
 * stored panel back to the manager to close.
 */
using UnityEngine;
using UnityEngine.UI;
using Balancity;
using System;

namespace Balancity
{
    public class MessageBox : MonoBehaviour
    {
        [Serializable]
        public class Button
        {
            public UnityEngine.UI.Button.ButtonClickedEvent m_onClick;
            public string m_textTerm;
        }

        [Serializable]
        public class Definition
        {
            public string m_messageTerm;
            public Button[] m_buttons;
            [Tooltip("Index of the button which will be triggered if Back button is pressed, -1 defaults to none")]
            public int m_cancelButtonIdx = -1;
        }

        public MessageBoxPanel Panel
        {
            get
            {
                return m_panel;
            }
        }

        [SerializeField]
        private Definition m_buttons;

        [SerializeField]
        private GameObject m_panelPrefab;

        /// <summary>
        /// Holds the panel from the latest OpenMessageBox call, and Panel exposes it so callers can
        /// change its text after opening.
        /// </summary>
        private MessageBoxPanel m_panel;

        public void OpenMessageBox()
        {
            // The result is cast with as, so a prefab whose instance is not a MessageBoxPanel
            // yields null and the box stays closed.
            m_panel = MonoSingleton<BaseMenuManager>.Instance.InstantiatePanelPrefab(m_panelPrefab) as MessageBoxPanel;
            if (m_panel)
            {
                m_panel.UpdateInfo(m_buttons);
                MonoSingleton<BaseMenuManager>.Instance.OpenPanel(m_panel);
            }
        }

        public void CloseMessageBox()
        {
            MonoSingleton<BaseMenuManager>.Instance.ClosePanel(m_panel);
        }
    }
}
