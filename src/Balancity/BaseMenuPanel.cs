/*
 * Base for menu panels: it activates on enter, deactivates on exit, and plays an enter or exit
 * clip that BaseMenuManager waits for before finishing an open or close. A clip plays through the
 * Animator when one is set, matched by state name, otherwise through an UnscaledAnimation
 * component. With no clip assigned, or with neither player present, the transition ends at once.
 * OpenPanel and ClosePanel only forward to the manager, which owns the stack.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;

namespace Balancity {
    /// <summary>
    /// BaseMenuManager reads this Canvas's sorting order to stack panels above one another.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class BaseMenuPanel : MonoBehaviour
    {
        [Header("MenuPanel Basics")]

        [SerializeField]
        protected Button m_backButton;

        [Header("MenuPanel Animations")]

        [SerializeField]
        private UnscaledAnimation m_animationTarget;

        [SerializeField]
        private Animator m_animator;

        [SerializeField]
        private AnimationClip m_enterTransition;

        [SerializeField]
        private AnimationClip m_exitTransition;
        
        public void OpenPanel() {
            MonoSingleton<BaseMenuManager>.Instance.OpenPanel(this);
        }

        public virtual void OnEnterPanel() {
            gameObject.SetActive(true);
        }

        public virtual void OnExitPanel() {
            gameObject.SetActive(false);
        }

        public virtual void OnEnterTransitionFinished() {}
        public virtual void OnExitTransitionFinished() {}


        public virtual void OnBackButtonPressed() {
            if (m_backButton != null && m_backButton.isActiveAndEnabled && m_backButton.interactable) {
                m_backButton.onClick.Invoke();
            }
        }

        public void ClosePanel() {
            MonoSingleton<BaseMenuManager>.Instance.ClosePanel(this);
        }

        public IEnumerator EnterTransitionCoroutine() {
            // With no clip assigned, OnEnterTransitionFinished is never called.
            if (m_enterTransition != null) {
                yield return PlayTransitionCoroutine(m_enterTransition);
                OnEnterTransitionFinished();
            }
        }

        public IEnumerator ExitTransitionCoroutine() {
            if (m_exitTransition != null) {
                yield return PlayTransitionCoroutine(m_exitTransition);
                OnExitTransitionFinished();
            }
        }

        private IEnumerator PlayTransitionCoroutine(AnimationClip clip) {
            if (m_animator != null) {
                // Plays the state named like the clip, so the Animator needs a state with exactly
                // that name. Polling starts one frame later and stops once normalizedTime reaches
                // 1, one full play of the state.
                m_animator.Play(clip.name);
                AnimatorStateInfo stateInfo;
                do {
                    yield return null;
                    stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);  // 0 so the coroutine always checks the same state
                }
                while (stateInfo.normalizedTime < 1);
            } else {
                if (m_animationTarget == null) {
                    // The component found here is kept in the field, so later transitions skip the
                    // lookup.
                    m_animationTarget = GetComponent<UnscaledAnimation>();
                    if (m_animationTarget == null) {
                        yield break;
                    }
                }
                m_animationTarget.Play(clip);
                do
                {
                    yield return null;
                } while (m_animationTarget.IsPlaying());
            }
        }
    }
}
