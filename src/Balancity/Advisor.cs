/*
 * Shows localized advisor messages in a panel. Each public Show method builds a localization term
 * from a prefix and a key, translates it, and passes the text to ShowText or ShowTextWithImage.
 * Those reject null text and, unless the message is critical, any request while the advisor is
 * busy. An accepted request starts ShowTextCoroutine, which waits until the advisor is idle, plays
 * the panel's open animation if needed, types the text out character by character, then waits for
 * a timer, a tap or a manual close. The private state field is shared by that coroutine, the tap
 * handler and DismissPanel, which either runs the message's callback and leaves the panel up, or
 * starts HidePanel to play the animation backwards and return to IdleHidden.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Balancity
{
public class Advisor : MonoSingleton<Advisor> {
    public GameObject m_advisorPanel;
    public Text m_advisorTextNoImage;
    public Text m_advisorTextImage;
    public Image m_advisorImage;
    public float m_animationTime;
    public Animation m_advisorAnimation;
    /// <summary>
    /// At 30 characters per second, ShowTextCoroutine waits 1/30 ≈ 0.033 s between characters.
    /// </summary>
    public float m_textSpeed = 30.0f; // character per second
    public float m_defaultWaitTime = 4.0f; // in seconds
    public AudioClip m_textBipSound;

	public const string AdvisorTermPrefix = "Advisor/";
	public const string LevelEndTermPrefix = "Advisor/LevelEnd/";
	public const string FTUETermPrefix = "Advisor/FTUE/";
	public const string ChopperEventTermPrefix = "Advisor/ChopperEvent/";
	public const string ChopperMissingTermPrefix = "Advisor/ChopperMissing/";
	public const string DisastersTermPrefix = "Advisor/Disasters/";
	public const string EarthquakeWarningTerm = DisastersTermPrefix + "EarthquakeWarning";
	public const string EarthquakeStartedTerm = DisastersTermPrefix + "EarthquakeStarted";
	public const string MeteoriteWarningTerm  = DisastersTermPrefix + "MeteoriteWarning";

    /// <summary>
    /// IsIdle accepts only IdleHidden and IdleVisible. Every other state blocks non-critical
    /// messages and makes critical ones wait inside ShowTextCoroutine.
    /// </summary>
    private enum AdvisorState
    {
        IdleHidden,
        IdleVisible,
        ShowingPanel,
        ShowingText,
        WaitingForTime,
        WaitingForTap,
        HidingPanel,
        WaitingForClose
    }

    /// <summary>
    /// Sets how a shown message ends: after m_defaultWaitTime, after the caller's custom time, on a
    /// tap, or only when DismissPanel or HideAdvisor is called, since taps are ignored in
    /// WaitingForClose.
    /// </summary>
    public enum WaitMode
    {
        WaitForDefaultTime,
        WaitForCustomTime,
        WaitForTap,
        Manual
    }

    private AdvisorState m_advisorState;
    /// <summary>
    /// A tap sets this while the panel opens or text is typing. The typing loop then stops waiting
    /// between characters and plays no bip. It is reset for each new message.
    /// </summary>
    private bool m_fastTextSpeed;
    public delegate void AdvisorDismissedCallback();
    /// <summary>
    /// Stored only after the text is fully typed, so an earlier tap cannot fire it. It is cleared
    /// once it has run.
    /// </summary>
    private AdvisorDismissedCallback m_dismissedCallback;

	public void ShowLevelEndText() {
		string termName = LevelEndTermPrefix + LevelConfig.Instance.ScenarioName;
        string translatedText = I2.Loc.LocalizationManager.GetTermTranslation(termName);
		ShowText(translatedText, false, WaitMode.WaitForDefaultTime);
	}

    public void ShowChopperMissingText(ChopperTarget.Type type)
    {
		string translatedText = I2.Loc.LocalizationManager.GetTermTranslation(ChopperMissingTermPrefix + type.ToString());

		ShowText(translatedText, false, WaitMode.WaitForDefaultTime);
	}

    public void ShowMeteoriteText()
    {
        string translatedText = I2.Loc.LocalizationManager.GetTermTranslation(MeteoriteWarningTerm);
        // Critical, so it skips the idle check and waits in the coroutine for the current message
        // to end instead of being dropped.
        ShowText(translatedText, true, WaitMode.WaitForDefaultTime);
    }

    public void ShowChopperEventText(ChopperTarget.Type type)
    {
        // Each chopper type's text is shown once. The type is recorded only when ShowText accepted
        // the message, so a text dropped because the advisor was busy can still appear later.
        if (ProgressionManager.Instance.HasShownFTUEBlockText(type.ToString()))
            return;

		string translatedText = I2.Loc.LocalizationManager.GetTermTranslation(ChopperEventTermPrefix + type.ToString());
        if (ShowText(translatedText, false, WaitMode.WaitForDefaultTime)) {
            ProgressionManager.Instance.AddShownFTUEBlockText(type.ToString());
        }
    }

	public void ShowEarthquakeText(bool started)
	{
		if (started == false) {
			ShowText(I2.Loc.LocalizationManager.GetTermTranslation(EarthquakeWarningTerm), false, WaitMode.WaitForDefaultTime);
		}
		else
			ShowText(I2.Loc.LocalizationManager.GetTermTranslation(EarthquakeStartedTerm), false, WaitMode.WaitForDefaultTime);
	}

    public void ShowLevelScriptText( string ftueTermName, Sprite imageToShow, WaitMode waitMode, float customWaitTime, AdvisorDismissedCallback callback )
    {
        string termName = AdvisorTermPrefix + ftueTermName;
        string translatedText = I2.Loc.LocalizationManager.GetTermTranslation(termName);
        // A text without translation is not shown; its callback runs at once so the script goes on.
        if (!ShowTextWithImage(translatedText, imageToShow, true, waitMode, customWaitTime, callback) && callback != null)
            callback();
    }

    /// <summary>
    /// Returns true when the translation is null or empty, so a missing term counts as handled.
    /// Otherwise it returns whether ShowText accepted the message.
    /// </summary>
    public bool ShowTutorialBlockText(BlockType blockType)
    {
		string termName = FTUETermPrefix + blockType.ToString();
		string translatedText = I2.Loc.LocalizationManager.GetTermTranslation(termName);
        if (string.IsNullOrEmpty(translatedText))
            return true;

		return ShowText(translatedText, false, WaitMode.WaitForDefaultTime);

    }

    /// <summary>
    /// Starts the hide animation whatever the current state. Together with DismissPanel, it is what
    /// ends a message shown in Manual wait mode.
    /// </summary>
    public void HideAdvisor()
    {
		StartCoroutine(HidePanel());
    }

    /// <summary>
    /// A tap while the panel opens or text is typing only speeds the text up. A tap in
    /// WaitingForTime or WaitingForTap dismisses the message, and other states ignore taps.
    /// </summary>
    public void OnAdvisorTap()
    {
        switch (m_advisorState)
        {
            case AdvisorState.ShowingPanel:
                m_fastTextSpeed = true;
				break;
            case AdvisorState.ShowingText:
                m_fastTextSpeed = true;
				break;
            case AdvisorState.WaitingForTime:
            case AdvisorState.WaitingForTap:
                DismissPanel();
                break;
        }
    }

    /// <summary>
    /// With a callback, the callback runs and the panel stays up in IdleVisible, so a follow-up
    /// message appears without the open animation. Without one, the panel hides.
    /// </summary>
    public void DismissPanel()
    {
        if (m_dismissedCallback != null)
        {
            m_dismissedCallback();
            m_dismissedCallback = null;
            m_advisorState = AdvisorState.IdleVisible;
        }
        else
            StartCoroutine(HidePanel());
    }

    /// <summary>
    /// Returns true when the message was accepted. Returns false for null text, or when a
    /// non-critical message meets a busy advisor. An accepted critical message may wait in the
    /// coroutine before it appears.
    /// </summary>
    public bool ShowText( string text, bool isCritical = false, WaitMode waitMode = WaitMode.WaitForDefaultTime, float customWaitTime = 0.0f, AdvisorDismissedCallback callback = null )
    {
        if (text == null)
            return false;

        if (isCritical == false && !IsIdle())
            return false;

        StartCoroutine(ShowTextCoroutine(text, null, waitMode, customWaitTime, callback));
        return true;
    }

    private bool ShowTextWithImage( string text, Sprite imageToShow, bool isCritical = false, WaitMode waitMode = WaitMode.WaitForDefaultTime, float customWaitTime = 0.0f, AdvisorDismissedCallback callback = null )
    {
        if (text == null)
            return false;

        if (isCritical == false && !IsIdle())
            return false;

        StartCoroutine(ShowTextCoroutine(text, imageToShow, waitMode, customWaitTime, callback));
        return true;
    }

    public bool IsIdle()
    {
        return m_advisorState == AdvisorState.IdleHidden || m_advisorState == AdvisorState.IdleVisible;
    }

    IEnumerator ShowTextCoroutine( string textToShow, Sprite imageToShow, WaitMode waitMode, float customWaitTime, AdvisorDismissedCallback dismissedCallback )
	{
        // A critical message arrives here while another is active and waits until the advisor is
        // idle again.
        while (!IsIdle())
        {
            yield return null;
        }
        string animName = m_advisorAnimation.clip.name;
        AnimationState animState = m_advisorAnimation[animName];

        bool textWithImage = imageToShow != null;
        m_advisorTextNoImage.enabled = !textWithImage;
        m_advisorTextImage.enabled = textWithImage;
        m_advisorImage.enabled = textWithImage;
        // Only one of the two text fields is enabled; the image variant fills its own field next
        // to the sprite.
        Text textToFill = (textWithImage) ? m_advisorTextImage : m_advisorTextNoImage;

        if (textWithImage) {
            m_advisorImage.sprite = imageToShow;
        }

        textToFill.text = null;

        m_fastTextSpeed = false;

        // An already visible panel, left in IdleVisible after a callback, skips the open
        // animation.
        if (m_advisorPanel.activeSelf == false)
        {
            m_advisorState = AdvisorState.ShowingPanel;
            m_advisorPanel.SetActive(true);
            animState.wrapMode = WrapMode.Once;
            animState.speed = 1.0f;
            // The clip plays forward from its start; HidePanel plays the same clip backwards.
            animState.normalizedTime = 0.0f;
            m_advisorAnimation.Play(animName);
            while (m_advisorAnimation.isPlaying)
            {
                yield return null;
            }
        }

        float speedDelta = 1.0f / m_textSpeed;
        float nextCharTime = 0.0f;
        AudioSource bipSource = null;
        m_advisorState = AdvisorState.ShowingText;

        
        // Each character waits until nextCharTime unless fast mode is on. In fast mode nothing
        // yields, so all remaining characters are added in the same frame.
        foreach( char c in textToShow )
        {
            if (m_fastTextSpeed == false)
            {
                while(Time.time < nextCharTime)
                {
                    yield return null;
                }
            }

            nextCharTime = Time.time + speedDelta;
            textToFill.text += c;

            if (m_fastTextSpeed == false && char.IsLetterOrDigit(c))
            {
                // Only letters and digits bip, each with a random pitch between 0.8 and 1.2.
                bipSource = AudioManager.Instance.PlayClip2d(m_textBipSound, false);
                bipSource.pitch = Random.Range(0.8f, 1.2f);
            }
        }

        textToFill.text = textToShow;

        // The callback is stored only now, so a tap-triggered DismissPanel can run it.
        m_dismissedCallback = dismissedCallback;

        if (waitMode == WaitMode.WaitForTap)
        {
            m_advisorState = AdvisorState.WaitingForTap;
        }
        else if ( waitMode == WaitMode.Manual)
        {
            m_advisorState = AdvisorState.WaitingForClose;
        }
        else
        {
            m_advisorState = AdvisorState.WaitingForTime;
            // Example: in default mode with m_defaultWaitTime 4, the panel is dismissed 4 s after
            // the text finishes typing.
            float dismissTime = Time.time + ((waitMode == WaitMode.WaitForDefaultTime) ? m_defaultWaitTime : customWaitTime);
            // The wait ends early once a tap has dismissed the panel, so a new message shown
            // before this one's time is up is never dismissed by this coroutine.
            while (m_advisorState == AdvisorState.WaitingForTime && Time.time < dismissTime)
            {
                yield return null;
            }
            if (m_advisorState == AdvisorState.WaitingForTime)
            {
                DismissPanel();
            }
        }
    }

    IEnumerator HidePanel()
    {
        // Setting HidingPanel first keeps IsIdle false, so queued critical messages wait until the
        // panel is fully hidden.
        m_advisorState = AdvisorState.HidingPanel;

        m_advisorTextNoImage.text = null;
        m_advisorTextImage.text = null;
        string animName = m_advisorAnimation.clip.name;
        AnimationState animState = m_advisorAnimation[animName];
        animState.wrapMode = WrapMode.Once;
        // Starting at normalized time 1 with speed −1 plays the open clip backwards.
        animState.normalizedTime = 1.0f;
        animState.speed = -1.0f;
        m_advisorAnimation.Play(animName);
        while(m_advisorAnimation.isPlaying)
        {
            yield return null;
        }

        // The next ShowTextCoroutine finds the panel inactive and plays the open animation again.
        m_advisorPanel.SetActive(false);
        m_advisorState = AdvisorState.IdleHidden;
    }
}
}
