/*
 * Shows a tooltip that names a build tool button's block and either describes it or explains why
 * it is locked. Update animates the tooltip each frame by scaling its container along a curve.
 * Showing plays the configured scale curve; closing plays the curve
 * AnimationUtils.InvertAnimationCurve builds from it once in Awake. The object is deactivated only
 * when a close runs to its end without interruption. Starting an animation while another runs
 * hands the elapsed time over, and the container's pivot follows the button's alignment so the box
 * grows to one side of the given position or around it.
 */
using System;
using Balancity;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class HudToolButtonTooltip : MonoBehaviour {

    [SerializeField]
    private Text m_blockName;
    [SerializeField]
    private Text m_blockDescription;
    [SerializeField]
    private AnimationClip m_openTooltipAnim;
    [SerializeField]
    private AnimationClip m_closeTooltipAnim;
    [SerializeField]
    private RectTransform m_container;
    [SerializeField]
    private RectTransform m_arrowTransform;
    [SerializeField]
    private AnimationCurve m_tooltipAnimationScale;

    private AnimationCurve m_tooltipAnimationScaleInverted;

    public enum ETooltipAlignment
    {
        Left = 0,         
        Center,         
        Right
    }

    /// <summary>
    /// Drives one scale curve by hand: elapsed time starts at a given offset, each Update sets a
    /// uniform scale from the curve, and the animation finishes once time reaches the last key.
    /// onFinish receives false on that natural end and true when Stop cuts it short.
    /// </summary>
    private class HudTooltipAnimation {
        private AnimationCurve m_scaleCurve;
        private Transform m_target;
        private float m_elapsedTime;
        private bool m_isFinished;
        private Vector3 m_scale;
        private Action<bool> m_onFinish;

        public HudTooltipAnimation (AnimationCurve scaleCurve, Transform transformToScale, float initialTime = 0, Action<bool> onFinish = null) {
            m_target = transformToScale;
            m_scaleCurve = scaleCurve;
            // A nonzero start time lets a new curve begin partway through, which SetupAnimation
            // uses for handover.
            m_elapsedTime = initialTime;
            m_isFinished = false;
            m_scale = Vector3.zero;
            m_onFinish = onFinish;
        }

        public bool IsFinished {
            get {
                return m_isFinished;
            }
        }

        public float ElapsedTime {
            get {
                return m_elapsedTime;
            }
        }

        public AnimationCurve ActiveCurve {
            get {
                return m_scaleCurve;
            }
        }

        public void Update(float deltaTime)
        {
            // Time keeps advancing after finishing, but the scale is no longer set.
            m_elapsedTime += deltaTime;

            if (!m_isFinished)
            {
                float currentScale = m_scaleCurve.Evaluate(m_elapsedTime);
                m_scale.Set(currentScale, currentScale, currentScale);
                m_target.localScale = m_scale;

                // Example: with the last key at 0.3 s and frames of 0.16 s, the second update
                // reaches 0.32 s, applies that scale and finishes.
                if (m_elapsedTime >= m_scaleCurve.keys[m_scaleCurve.length - 1].time)
                {
                    m_isFinished = true;

                    if (m_onFinish != null) {
                        m_onFinish(false);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the scale alone; the replacing animation sets it on its next update.
        /// </summary>
        public void Stop() {
            m_isFinished = true;

            if (m_onFinish != null) {
                m_onFinish(true);
            }
        }
    }

    private HudTooltipAnimation m_scaleAnimation;


    void Awake() {
        m_tooltipAnimationScaleInverted = AnimationUtils.InvertAnimationCurve(m_tooltipAnimationScale);
    }

    public void ShowTooltip(HudToolButton toolButton, Vector3 position)
    {        
        // Special buildings get one fixed localized title instead of a per-type name; the block's
        // own description is shown only when the button is Available, otherwise the lock reason.
        ShowTooltip(toolButton.GetBlockType() != BlockType.SpecialBuilding ? BaseBlock.GetBlockName(toolButton.GetBlockType(), toolButton.GetBlockLevel(), false) : LocalizationManager.GetTermTranslation("block_SpecialBuilding_Name"),
            toolButton.GetToolButtonStatus() == HudToolButton.EToolButtonStatus.Available ? BaseBlock.GetBlockDescription(toolButton.GetBlockType(), toolButton.GetBlockLevel()) : GetButtonLockMessage(toolButton), toolButton.GetTooltipAlignment(), position);
    }

     public void ShowTooltip(string title, string description, ETooltipAlignment aligment, Vector3 position) {
        m_blockName.text = title;
        m_blockDescription.text = description;
        
        // Activated before the animation is set up, so Update runs and drives it.
        gameObject.SetActive(true);

        SetupAnimation(m_tooltipAnimationScale);
        transform.position = position;
        SetAlignment(aligment);
    }

    private void SetupAnimation(AnimationCurve curve, Action<bool> onFinish = null)
    {
        // A running animation is stopped and handed over. The new one starts at the old curve's
        // remaining time. For example, with a 0.3 s curve and 0.1 s elapsed, the reverse animation
        // starts at 0.2 s, so the scale continues from where it was instead of jumping. The same
        // curve again goes on from its elapsed time.
        if (m_scaleAnimation != null)
        {            
            // Only an unfinished animation can be here, since Update clears a finished one in the
            // same frame; Stop reports it as interrupted, so a pending close doesn't hide the
            // tooltip.
            m_scaleAnimation.Stop();
                        
            AnimationCurve oldCurve = m_scaleAnimation.ActiveCurve;
            Keyframe lastKey = oldCurve.keys[oldCurve.length - 1];
            float remainingTime = lastKey.time - m_scaleAnimation.ElapsedTime;

            m_scaleAnimation = new HudTooltipAnimation(curve, m_container, oldCurve == curve ? m_scaleAnimation.ElapsedTime : remainingTime, onFinish);
        }
        else
        {
            m_scaleAnimation = new HudTooltipAnimation(curve, m_container, 0, onFinish);
        }
    }

    private ETooltipAlignment GetAlignment(Vector3 position) {
        RectTransform parent = (HudBuildButtons.Instance.transform as RectTransform);
        Vector3[] parentCorners = new Vector3[4];        
        parent.GetWorldCorners(parentCorners);        

        float leftPos = position.x - m_container.sizeDelta.x / 2;
        float rightPos = position.x + m_container.sizeDelta.x / 2;
        
        if (leftPos < parentCorners[0].x)
        {
            return ETooltipAlignment.Left;
        }
        else if (rightPos > parentCorners[3].x)
        {
            return ETooltipAlignment.Right;
        }

        return ETooltipAlignment.Center;
    }

    private void SetAlignment(ETooltipAlignment alignment)
    {
        switch (alignment)
        {
            case ETooltipAlignment.Left:
                // Pivot x 0 puts the box's left edge at the position so it extends right, and the
                // arrow takes the opposite pivot; Right mirrors this, Center centres both, and
                // pivot y is kept.
                m_container.pivot = new Vector2(0, m_container.pivot.y);
                m_arrowTransform.pivot = new Vector2(1, m_arrowTransform.pivot.y);
                break;
            case ETooltipAlignment.Center:
                m_container.pivot = new Vector2(0.5f, m_container.pivot.y);
                m_arrowTransform.pivot = new Vector2(0.5f, m_arrowTransform.pivot.y);
                break;
            case ETooltipAlignment.Right:
                m_container.pivot = new Vector2(1, m_container.pivot.y);
                m_arrowTransform.pivot = new Vector2(0, m_arrowTransform.pivot.y);
                break;
            default:
                break;
        }        
    }

    public void CloseTooltip()
    {
        SetupAnimation(m_tooltipAnimationScaleInverted, OnFinishClose);
    }

    /// <summary>
    /// An interrupted close was replaced by a show or by another close, so hiding is left to the
    /// animation that runs to its end.
    /// </summary>
    private void OnFinishClose(bool interrupted) {
        if (interrupted) {
            return;
        }
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (m_scaleAnimation != null)
        {
            // Uses scaled Time.deltaTime, so a time scale of 0 holds the tooltip at its current
            // size.
            m_scaleAnimation.Update(Time.deltaTime);

            if (m_scaleAnimation.IsFinished)
            {                
                // Cleared once finished, so the next SetupAnimation starts from 0 instead of
                // handing over.
                m_scaleAnimation = null;                
            }
        }
    }

    private string GetButtonLockMessage(HudToolButton button) {
        switch (button.GetToolButtonStatus())
        {
            case HudToolButton.EToolButtonStatus.Available:
                // ShowTooltip asks for a lock message only when the button isn't Available, so
                // this branch just returns empty text.
                return string.Empty;
            case HudToolButton.EToolButtonStatus.Locked:                
                // Finds the challenge whose reward is this button's unlockable and inserts that
                // challenge's "Challenges/" term, built from its level UID, into the requisite
                // text; with no such challenge the not-implemented text is returned.
                MissionsConfig.ChallengeInfo challenge = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().MissionsConfiguration.GetChallengeWithReward(button.Unlockable);
                if (challenge != null) {
                    string message = LocalizationManager.GetTermTranslation("block_button_requisite");
                    return string.Format(message, LocalizationManager.GetTermTranslation("Challenges/" + challenge.m_levelUID));
                }
                return LocalizationManager.GetTermTranslation("block_button_not_implemented");
            case HudToolButton.EToolButtonStatus.LockedByChallengeOrScenario:
                return LocalizationManager.GetTermTranslation("block_button_unavailable");
            case HudToolButton.EToolButtonStatus.LockedByMilestone:
                return LocalizationManager.GetTermTranslation("block_button_milestone");
            default:
                break;
        }

        return string.Empty;
    }

}
