/*
 * Entry in the mission-finish reward list. It shows one unlockable's localized name term and its
 * unlocked sprite, and it is configured once per unlockable by MissionFinishPanel.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace Balancity
{
    public class MissionFinishUnlockable : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        public Text m_name;

        [SerializeField]
        public Image m_image;

        public void Config(Unlockable unlockable)
        {
            m_name.text = LocalizationManager.GetTermTranslation(unlockable.NameTerm);
            m_image.sprite = unlockable.UnlockedSprite;
        }

    }
}
