/*
 * Base for a shop button: Awake hooks the button's click to the subclass's OnPressed, caches
 * ProgressionManager, and then calls OnAwake for subclass setup. Each subclass supplies
 * UpdateState and OnPressed; the base only re-runs UpdateState every frame while the state is
 * UnlockeableWithVideoAd.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity {
    public abstract class BasePurchasableButton : MonoBehaviour {

        protected enum EPurchasableState {
            Unavailable,
            UnlockeableWithVideoAd,
            Locked,
            Unlocked
        };

        [Header("Purchasable Properties")]

        [SerializeField]
        protected Text m_purchasableNameText;

        [SerializeField]
        protected Image m_purchasableIconImage;

        [SerializeField]
        protected GameObject m_purchasableRewardedAdImage;

        [SerializeField]
        protected GameObject m_lockedImage;

        [SerializeField]
        protected GameObject m_backgroundEnabledImage;

        [SerializeField]
        protected GameObject m_backgroundDisabledImage;

        [SerializeField]
        protected GameObject m_newIcon;

        [SerializeField]
        private Button m_purchaseButton;

        [Header("Message Boxes")]

        [SerializeField]
        protected MessageBox m_unlockVideoMessageBox;

        [SerializeField]
        protected MessageBox m_unavailableMessageBox;

        /// <summary>
        /// Starts as Unavailable, the first enum value, until a subclass sets it.
        /// </summary>
        protected EPurchasableState m_state;

        protected ProgressionManager m_progression;

        protected abstract void OnPressed();
        public abstract void UpdateState();

        private void Awake() {
            m_progression = MonoSingleton<ProgressionManager>.Instance;

            // Listeners added from code are removed first, leaving this handler as the only
            // code-added one.
            m_purchaseButton.onClick.RemoveAllListeners();
            m_purchaseButton.onClick.AddListener(OnPurchasableButtonPressed);

            OnAwake();
        }

        protected virtual void OnAwake() { }

        private void Update() {
            // Only the video-ad state is polled; other states change only when UpdateState is
            // called from elsewhere.
            if(m_state == EPurchasableState.UnlockeableWithVideoAd) {
                UpdateState();
            }
        }

        void OnPurchasableButtonPressed() {
            OnPressed();
        }
    }
}
