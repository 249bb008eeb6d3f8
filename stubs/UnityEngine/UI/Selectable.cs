// Stand-in for the Unity engine's UnityEngine.UI Selectable and Button. Button.onClick is a real
// UnityEvent; Button.OnPointerClick presses the button only while it is active, enabled and
// interactable, as the engine does. Each instantiated
// copy of a Button gets its own onClick with the original's listeners, those aimed at objects inside
// the copied hierarchy pointed at their copies.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public SpriteState spriteState { get; set; }

        // The own flag (no CanvasGroup here takes interaction away).
        public virtual bool IsInteractable()
        {
            return interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_onClick = new ButtonClickedEvent();

        // Set on a copy made by Instantiate: the targets of its listeners, which Instantiate points
        // at their copies inside the copied hierarchy; applied at the copy's first use.
        List<Object> m_cloneTargets;

        public ButtonClickedEvent onClick
        {
            get
            {
                ApplyCloneTargets();
                return m_onClick;
            }
            set
            {
                m_cloneTargets = null;
                m_onClick = value;
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            onClick?.Invoke();
        }

        internal override void ResetEngineState(GameObject owner)
        {
            base.ResetEngineState(owner);
            // A copy made by Instantiate gets its own click event with the original's listeners.
            m_cloneTargets = null;
            if (m_onClick != null)
            {
                m_onClick = (ButtonClickedEvent)m_onClick.CloneListeners();
                m_cloneTargets = m_onClick.ListenerTargets();
            }
        }

        void ApplyCloneTargets()
        {
            if (m_cloneTargets != null)
            {
                List<Object> targets = m_cloneTargets;
                m_cloneTargets = null;
                m_onClick?.RetargetListeners(targets);
            }
        }
    }
}
