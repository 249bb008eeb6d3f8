/*
 * Localized message box. Its text, button labels and button actions are filled in by one of
 * several update methods before it is opened.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Balancity
{
    public class MessageBoxPanel : BaseMenuPanel
    {
        [SerializeField]
        private Button[] m_buttons;

        [SerializeField]
        private Text[] m_buttonTexts;

        [SerializeField]
        private Text m_messageText;
        
        /// <summary>
        /// Sets only the message and the first button label. Every other button keeps its current
        /// text.
        /// </summary>
        public void UpdateInfo1(string messageTerm, string buttonTerm)
        {
            m_messageText.text = LocalizationManager.GetTermTranslation(messageTerm);
            m_buttonTexts[0].text = LocalizationManager.GetTermTranslation(buttonTerm);
        }

        public void UpdateInfo(string messageTerm, string[] buttonTerms)
        {
            m_messageText.text = LocalizationManager.GetTermTranslation(messageTerm);

            int btnIdx = 0;
            // Copies at most as many terms as there are text fields: with three terms and two
            // texts, two labels are set and the third term is dropped.
            foreach(string btnTerm in buttonTerms)
            {
                m_buttonTexts[btnIdx].text = btnTerm;
                ++btnIdx;
                if(btnIdx >= m_buttonTexts.Length)
                    break;
            }
        }

        public void UpdateInfo(MessageBox.Definition info)
        {
            // The definition must list exactly as many buttons as the panel has. On a mismatch the
            // panel is left untouched.
            if (m_buttons.Length != info.m_buttons.Length)
                return;

            m_messageText.text = LocalizationManager.GetTermTranslation(info.m_messageTerm);
            int index = 0;
            foreach(MessageBox.Button btn in info.m_buttons)
            {
                // Replaces each button's whole click event with the definition's, which drops any
                // listeners added earlier.
                m_buttons[index].onClick = btn.m_onClick;
                m_buttonTexts[index].text = LocalizationManager.GetTermTranslation(btn.m_textTerm);
                ++index;
            }

            // A non-negative cancel index makes that button the panel's back button. A negative
            // index keeps the current back button.
            if (info.m_cancelButtonIdx >= 0)
                m_backButton = m_buttons[info.m_cancelButtonIdx];
        }

        public void OverrideButtonAction(int buttonIdx, UnityAction action)
        {
            // Clears every existing listener first, so the given action becomes the button's only
            // listener.
            m_buttons[buttonIdx].onClick.RemoveAllListeners();
            m_buttons[buttonIdx].onClick.AddListener(action);
        }

        public void UpdateMsgText(string key)
        {
            m_messageText.text = LocalizationManager.GetTermTranslation(key);
        }
    }
}
