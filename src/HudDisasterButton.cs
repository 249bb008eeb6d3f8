/*
 * A HUD button that starts one kind of disaster when pressed and shows a localized tooltip on a
 * long press. The inherited Update calls OnLongTap once the hold reaches the tooltip delay from
 * HudBuildButtons. Pointer up or exit closes the tooltip only when this button opened it. Whether
 * the button is enabled also depends on its optional unlockable.
 */
using UnityEngine;
using Balancity;

#pragma warning disable


public class HudDisasterButton : HudButton
{
    [SerializeField]
    private DisasterType m_disasterType = DisasterType.Fire;

    [SerializeField]
    private Unlockable m_unlockable;


    [SerializeField]
    private HudToolButtonTooltip.ETooltipAlignment m_tooltipAlignment = HudToolButtonTooltip.ETooltipAlignment.Center;

    private bool m_showingTooltip = false;

    /// <summary>
    /// The enum value fills {0} with its member name, so for Fire the title key becomes
    /// "disasters_Fire_tooltip_title".
    /// </summary>
    private const string kTitleTermFormat = "disasters_{0}_tooltip_title";
    private const string kDescriptionTermFormat = "disasters_{0}_tooltip_desc";
    private const string kUnavailableTerm = "disasters_tooltip_unavailable";

    #region Callbacks
    protected override void OnLongTap()
    {
        m_showingTooltip = true;

        string title = I2.Loc.LocalizationManager.GetTermTranslation(string.Format(kTitleTermFormat, m_disasterType));
        // A null unlockable counts as available. Only a set unlockable that is still locked swaps
        // in the shared unavailable text.
        string description = I2.Loc.LocalizationManager.GetTermTranslation(m_unlockable == null || LevelConfig.Instance.IsUnlocked(m_unlockable) ?
            string.Format(kDescriptionTermFormat, m_disasterType) : kUnavailableTerm);

        HudBuildButtons.Instance.ShowTooltip(title, description, m_tooltipAlignment, transform.position);
    }

    protected override void OnPointerExit()
    {
        if (m_showingTooltip == true)
        {
            m_showingTooltip = false;
            HudBuildButtons.Instance.CloseTooltip();
        }
    }

    protected override void OnPointerUp()
    {
        if (m_showingTooltip == true)
        {
            m_showingTooltip = false;
            HudBuildButtons.Instance.CloseTooltip();
        }
    }
    #endregion Callbacks

    public void OnDissasterButtonPressed()
    {
        ProvokeDisaster(m_disasterType);
    }

    public void SetDisasterButtonEnabled(bool enabled)
    {
        // This can only turn an enable request into disabled. A disable request, or a button
        // without an unlockable, passes through unchanged.
        if (enabled == true && m_unlockable)
        {
            enabled &= LevelConfig.Instance.IsUnlocked(m_unlockable);
        }
        SetButtonEnabled(enabled);
    }

    /// <summary>
    /// Disaster types without a case here fall through and start nothing.
    /// </summary>
    private static void ProvokeDisaster(DisasterType type)
    {
        switch (type)
        {
            case DisasterType.Fire:
                FireMgr.Instance.StartFire();
                break;
            case DisasterType.Earthquake:
                EarthquakeManager.Instance.StartEarthquake(false, 0.0f);
                break;
            case DisasterType.Robbery:
                RobberyManager.Instance.SpawnNewRobbery();
                break;
            case DisasterType.Riot:
                RiotManager.Instance.SpawnNewRiot();
                break;
            case DisasterType.Meteorite:
                MeteoriteManager.Instance.SpawnMeteorite();
                break;
        }
    }

    private enum DisasterType
    {
        Fire = 0,
        Robbery = 1,
        FallenCitizen = 2,
        Meteorite = 3,
        Riot = 4,
        Earthquake = 5,
        UFO = 6
    }
}
