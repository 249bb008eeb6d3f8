/*
 * A build-toolbar button tied to a tool mode, block type and level, which forwards hover,
 * selection and long-press tooltip events to the HudBuildButtons singleton. Its enabled state
 * combines the caller's request with the level's unlock check, and enabling can attach a "new"
 * highlight that is removed on selection or disable. GetToolButtonStatus turns the enabled and
 * unlock flags into a reason for a locked button.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Balancity
{
    public class HudToolButton : HudButton
    {
        [SerializeField] private HudBuildButtons.ToolMode m_toolMode;
        [SerializeField] private BlockType m_blockType;
        [SerializeField] private int m_blockLevel;
        [SerializeField] private bool m_canHightlight;
        [SerializeField] private Unlockable m_unlockable;
        [SerializeField] private HudToolButtonTooltip.ETooltipAlignment m_tooltipAlignment;

        public enum EToolButtonStatus
        {
            Available,
            Locked,
            LockedByChallengeOrScenario,
            LockedByMilestone,
        }

        public HudBuildButtons.ToolMode GetToolMode()
        {
            return m_toolMode;
        }

        public BlockType GetBlockType()
        {
            return m_blockType;
        }

        public int GetBlockLevel() { return m_blockLevel; }

        public HudToolButtonTooltip.ETooltipAlignment GetTooltipAlignment()
        {
            return m_tooltipAlignment;
        }

        GameObject m_toolPrefab;
        /// <summary>
        /// Highlight created by HudBuildButtons when the button becomes enabled; null when none is
        /// shown.
        /// </summary>
        GameObject m_newButtonHighlight;
        bool m_selected = false;
        bool m_showingTooltip = false;
        /// <summary>
        /// Starts true, so a first SetEnabled(true) on an unlocked button returns early and adds no
        /// highlight.
        /// </summary>
        bool m_enabled = true;

        public bool Selected
        {
            get { return m_selected; }
        }

        public bool Enabled
        {
            get { return m_enabled; }
        }

        public Unlockable Unlockable
        {
            get { return m_unlockable; }
        }

        protected override void OnPointerEnter()
        {
            // Hover reaches HudBuildButtons only while enabled, but an open tooltip is closed on
            // exit either way.
            if (m_enabled)
            {
                MonoSingleton<HudBuildButtons>.Instance.OnPointerEnterToolButton(m_blockType, m_blockLevel, this);
            }
        }

        protected override void OnPointerExit()
        {
            if (m_enabled)
            {
                MonoSingleton<HudBuildButtons>.Instance.OnPointerExitToolButton(m_blockType);
            }

            if (m_showingTooltip)
            {
                CloseTooltip();
            }
        }

        protected override void OnPointerUp()
        {
            if (m_showingTooltip)
            {
                CloseTooltip();
            }
        }

        protected override void OnLongTap()
        {
            // A long press opens the tooltip; releasing the pointer or leaving the button closes
            // it.
            ShowTooltip();
        }

        private void ShowTooltip()
        {
            MonoSingleton<HudBuildButtons>.Instance.ShowTooltip(this);
            m_showingTooltip = true;
        }

        private void CloseTooltip()
        {
            m_showingTooltip = false;
            MonoSingleton<HudBuildButtons>.Instance.CloseTooltip();
        }

        public GameObject ToolPrefab
        {
            get { return m_toolPrefab; }
            set { m_toolPrefab = value; }
        }

        public void Select()
        {
            MonoSingleton<HudBuildButtons>.Instance.SelectTool(m_toolMode, m_blockType, m_blockLevel);
            MonoSingleton<HudBuildButtons>.Instance.SetSelectedButton(this);
        }

        public Sprite GetSelectedSprite()
        {
            // The sprite used for the selected tool is the button's highlighted sprite.
            return m_uiButton.spriteState.highlightedSprite;
        }

        public void SetSelected(bool selected)
        {
            // Returning early on no change means interactable, the reactivation and highlight
            // removal run once per change.
            if (m_selected == selected)
            {
                return;
            }

            m_selected = selected;
            // A selected button is not interactable, so it cannot be pressed again while selected.
            m_uiButton.interactable = !selected;

            if (!selected)
            {
                // Deactivating and reactivating runs the button's disable and enable callbacks,
                // refreshing its displayed state after interactable is restored.
                gameObject.SetActive(false);
                gameObject.SetActive(true);
            }
            else
            {
                RemoveNewButtonHighlight();
            }
        }

        private void RemoveNewButtonHighlight()
        {
            if (m_newButtonHighlight != null)
            {
                Destroy(m_newButtonHighlight);
                MonoSingleton<HudBuildButtons>.Instance.RemoveNewButtonHighlight(transform);
                m_newButtonHighlight = null;
            }
        }

        public void SetEnabled(bool enabled, bool forceHightlight = false)
        {
            // A request to enable becomes false when the button has an unlockable the level has
            // not unlocked; a request to disable is never overridden.
            if (enabled && m_unlockable != null)
            {
                enabled &= MonoSingleton<LevelConfig>.Instance.IsUnlocked(m_unlockable);
            }

            if (m_enabled == enabled)
            {
                return;
            }

            WarmupComponents();

            m_enabled = enabled;

            if (!enabled)
            {
                if (m_selected)
                {
                    // Disabling the selected tool first clears the active tool to None, then
                    // deselects.
                    MonoSingleton<HudBuildButtons>.Instance.SelectTool(HudBuildButtons.ToolMode.None, BlockType.Basic, 0);
                    SetSelected(false);
                }
                RemoveNewButtonHighlight();
            }
            else if (m_canHightlight || forceHightlight)
            {
                // Dynamic UI for NEW
                m_newButtonHighlight = MonoSingleton<HudBuildButtons>.Instance.AddNewButtonHighlight(transform);
            }

            SetButtonEnabled(enabled);
        }

        /// <summary>
        /// Later checks override earlier ones. A disabled but unlocked button reports
        /// LockedByChallengeOrScenario; one not unlocked reports Locked; a disabled special
        /// building outside a challenge reports LockedByMilestone even if also not unlocked.
        /// </summary>
        public EToolButtonStatus GetToolButtonStatus()
        {
            EToolButtonStatus status = EToolButtonStatus.Available;
            if (!m_enabled)
            {
                status = EToolButtonStatus.LockedByChallengeOrScenario;
            }
            if (m_unlockable != null &&
                !MonoSingleton<LevelConfig>.Instance.IsUnlocked(m_unlockable))
            {
                status = EToolButtonStatus.Locked;
            }

            if (!m_enabled &&
                m_blockType == BlockType.SpecialBuilding &&
                !MonoSingleton<LevelConfig>.Instance.IsChallenge)
            {
                status = EToolButtonStatus.LockedByMilestone;
            }

            return status;
        }
    }
}
