/*
 * Holds main HUD button references and hides the cheats button when the scene starts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class HudMainButtons : MonoSingleton<HudMainButtons>
    {
        public GameObject m_cheatsButton;

        public Text m_fpsTexts;

        protected void Start()
        {
            m_cheatsButton.SetActive(false);
        }
    }
}
