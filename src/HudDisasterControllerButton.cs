/*
 * A toggle that shows and hides a container of disaster buttons with a timed fade. The states run
 * Hidden, then Showing, then Showed, then Hidding, then back to Hidden. While Showed, an auto-hide
 * deadline is checked every frame before the fades advance. During a fade, buttons further left
 * reach full alpha sooner than those on the right. A long press shows a tooltip whose text depends
 * on challenge mode and unlock status.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Balancity;

#pragma warning disable


public class HudDisasterControllerButton : HudButton
{
    /// <summary>
    /// Showing and Hidding are timed fades; Showed waits for the auto-hide deadline.
    /// </summary>
    private enum DisastersButtonState
    {
        Showing,    // Si está mostrando los botones;
        Hidding,    // Si se están yendo los botones;
        Hidden,     // Si se han ido los botones;
        Showed      // Si se han mostrado los botones y va a esperar un tiempo hasta esconderlos;
    }

    [SerializeField]
    private GameObject m_container;

    /// <summary>
    /// Zero turns auto-hide off, because OnUpdate skips the hide check for that value.
    /// </summary>
    [SerializeField]
    private float m_hideButtonsWaitTime = 3f;

    [SerializeField]
    private float m_fadeTime = 0.1f;

    [SerializeField]
    private Unlockable m_unlockable;
    [SerializeField]
    private HudToolButtonTooltip.ETooltipAlignment m_tooltipAlignment;

    private bool m_showingTooltip = false;

    public bool Enabled
    {
        get { return m_enabled; }
    }

    private bool m_enabled = true;

    /// <summary>
    /// Counts down from m_fadeTime during a fade; below zero ends it.
    /// </summary>
    private float m_animationElapsedTime;
    /// <summary>
    /// An absolute Time.time deadline, set when entering Showed.
    /// </summary>
    private float m_hideDisasterButtonsTimer;

    private DisastersButtonState m_state = DisastersButtonState.Hidden;

    protected override void OnAwake()
    {
        base.OnAwake();

        m_state = DisastersButtonState.Hidden;
        m_container.SetActive(false);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // If should hide, hide.
        if (m_state == DisastersButtonState.Showed)
        {
            // Example: with a wait of 3 and Showed entered at time 10, the buttons start hiding
            // once Time.time reaches 13.
            if (m_hideButtonsWaitTime != 0.0f
                && m_hideDisasterButtonsTimer <= Time.time)
            {
                HideDisasterButtons();
                m_hideDisasterButtonsTimer = 0.0f;
            }
        }

        // Update.
        UpdateState();
    }

    public void ShowDisasterButtons()
    {
        SetState(DisastersButtonState.Showing);
    }

    public void HideDisasterButtons()
    {
        SetState(DisastersButtonState.Hidding);
    }

    /// <summary>
    /// A bar that is fading out reverses to showing, while Showing or Showed starts hiding.
    /// </summary>
    public void ToggleDisasterButtons()
    {
        if (m_state == DisastersButtonState.Hidding || m_state == DisastersButtonState.Hidden)
        { ShowDisasterButtons(); }
        else
        { HideDisasterButtons(); }
    }

    /// <summary>
    /// Nothing skips a repeat of the same state, so calling Show again while Showing restarts the
    /// fade timer.
    /// </summary>
    private void SetState(DisastersButtonState newState)
    {
        m_state = newState;

        switch (newState)
        {
            case DisastersButtonState.Showing:
                m_container.SetActive(true);
                m_animationElapsedTime = m_fadeTime;
                // The true argument includes inactive children; each child still checks its own
                // unlockable.
                SetDisasterButtonsEnabled();
                break;
            case DisastersButtonState.Hidding:
                m_animationElapsedTime = m_fadeTime;
                break;
            case DisastersButtonState.Hidden:
                // The container stays active through Hidding and is switched off only once the
                // fade-out has finished.
                m_container.SetActive(false);
                break;
            case DisastersButtonState.Showed:
                m_hideDisasterButtonsTimer = Time.time + m_hideButtonsWaitTime;
                break;
        }
    }

    private void SetDisasterButtonsEnabled()
    {
        HudDisasterButton[] buttons = GetComponentsInChildren<HudDisasterButton>(true);
        for (int i = 0, c = buttons.Length; i < c; ++i)
        {
            buttons[i].SetDisasterButtonEnabled(true);
        }
    }

    private void UpdateState()
    {
        switch (m_state)
        {
            case DisastersButtonState.Showing:
                {
                    m_animationElapsedTime -= Time.deltaTime;
                    if (m_animationElapsedTime >= 0f)
                    {
                        // Alpha rises as the timer falls. Example: with fade time 0.1 and 0.025
                        // left, alpha is 1 - 0.25 = 0.75.
                        float alpha = Mathf.Min(Mathf.Max(1.0f - m_animationElapsedTime / m_fadeTime, 0.0f), 1.0f);
                        SetButtonsAlpha(alpha);
                    }
                    else
                    {
                        SetState(DisastersButtonState.Showed);
                    }
                    break;
                }
            case DisastersButtonState.Hidding:
                {
                    m_animationElapsedTime -= Time.deltaTime;
                    if (m_animationElapsedTime >= 0f)
                    {
                        // Alpha falls from 1 to 0 as the timer runs out.
                        float alpha = Mathf.Min(Mathf.Max(m_animationElapsedTime / m_fadeTime, 0.0f), 1.0f);
                        SetButtonsAlpha(alpha);
                    }
                    else
                    {
                        SetState(DisastersButtonState.Hidden);
                    }
                    break;
                }
        }
    }

    private void SetButtonsAlpha(float alpha)
    {
        CanvasRenderer[] renderers = m_container.GetComponentsInChildren<CanvasRenderer>();
        // Finds the horizontal span of all renderers in world x, which is used to scale each one's
        // alpha.
        float minX = 100000000.0f;
        float maxX = -100000000.0f;
        for (int i = 0, c = renderers.Length; i < c; ++i)
        {
            maxX = Math.Max(renderers[i].transform.position.x, maxX);
            minX = Math.Min(renderers[i].transform.position.x, minX);
        }

        // Zero when all renderers share one x; they then all take the base alpha.
        float intervalX = maxX - minX;

        for (int i = 0, c = renderers.Length; i < c; ++i)
        {
            float alphaRenderer = alpha;
            if (intervalX > 0.0f)
            {
                // The multiplier is 5 at the leftmost renderer and 1 at the rightmost. Example:
                // with a base alpha of 0.1, the leftmost gets 0.5, a middle one 0.3 and the
                // rightmost 0.1, before clamping to the 0 to 1 range.
                alphaRenderer *= 1.0f + 4.0f * (1.0f - (renderers[i].transform.position.x - minX) / intervalX);
            }
            alphaRenderer = Math.Max(alphaRenderer, 0.0f);
            alphaRenderer = Math.Min(alphaRenderer, 1.0f);
            renderers[i].SetAlpha(alphaRenderer);
        }
    }

    public void SetEnabled(bool enabled)
    {
        if (enabled == true && m_unlockable != null)
        {
            enabled &= LevelConfig.Instance.IsUnlocked(m_unlockable);
        }

        // Stored so the Enabled property reports the result after the unlock check, not the
        // requested value.
        m_enabled = enabled;
        SetButtonEnabled(m_enabled);
    }

    #region Callbacks
    protected override void OnLongTap()
    {
        m_showingTooltip = true;

        string title = I2.Loc.LocalizationManager.GetTermTranslation("disasters_bar_tooltip_title");
        string description = GetDescriptionMessage();
        HudBuildButtons.Instance.ShowTooltip(title, description, m_tooltipAlignment, transform.position);
    }

    /// <summary>
    /// The checks run in order: challenge mode first, then unlocked, then locked with a set
    /// unlockable. Anything left over falls back to the not-implemented text.
    /// </summary>
    private string GetDescriptionMessage()
    {
        if (LevelConfig.Instance.IsChallenge)
        {
            return I2.Loc.LocalizationManager.GetTermTranslation("disasters_bar_tooltip_unavailable");
        }
        else if (LevelConfig.Instance.IsUnlocked(m_unlockable))
        {
            return I2.Loc.LocalizationManager.GetTermTranslation("disasters_bar_tooltip_desc");
        }
        else if (m_unlockable != null)
        {
            // Finds the challenge that rewards this unlockable, so the tooltip can name the level
            // the player must finish.
            string levelUID = ProgressionManager.Instance.GetGlobalConfig().MissionsConfiguration.GetChallengeWithReward(m_unlockable).m_levelUID;
            string translationLevel = I2.Loc.LocalizationManager.GetTermTranslation("Challenges/" + levelUID);

            return String.Format(I2.Loc.LocalizationManager.GetTermTranslation("disasters_bar_tooltip_locked"), translationLevel);
        }
        else
        {
            return String.Format(I2.Loc.LocalizationManager.GetTermTranslation("block_button_not_implemented"));
        }
    }

    protected override void OnPointerExit()
    {
        // The flag keeps a pointer exit from closing a tooltip this button did not open.
        if (m_showingTooltip == true)
        {
            m_showingTooltip = false;
            HudBuildButtons.Instance.CloseTooltip();
        }
    }

    protected override void OnPointerUp()
    {
        // Same guard on release; the flag is cleared so the tooltip is closed only once.
        if (m_showingTooltip == true)
        {
            m_showingTooltip = false;
            HudBuildButtons.Instance.CloseTooltip();
        }
    }
    #endregion Callbacks
}
