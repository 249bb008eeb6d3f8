/*
 * Runs the end-of-level sequence. Start records the FTUE state, switches the main loop to game
 * over, deletes the auto-save, starts an online game-over message request and starts RunGameOver.
 * That coroutine slows the music, destroys the HUD, renders the main camera into a render texture,
 * shakes the camera and ramps up a grayscale effect. It shows a newspaper on free-build levels,
 * then waits for the online message to resolve and, if it was shown, to be dismissed. From
 * NewspaperAnimationReady on, the button opens the tally screen when the FTUE is completed, else
 * it reloads the scene; the tally screen also opens by itself after a delay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Balancity
{
public class GameOverSequence : MonoBehaviour {

    public float m_gameOverMusicSpeed;
    public float m_gameOverMusicSlowdownTine;
    public float m_grayscaleWait = 1.0f;
    public float m_newspaperWait = 1.0f;
    public float m_showTallyScreenTime = 3.0f;
    public GameObject m_gameOverPanel;
    public GameObject m_newspaper;
    public GameObject m_tallyScreenPrefab;
    public RenderTexture m_renderTexture;
    public Text m_textDate;
    public Text m_textTitle;
    public Text m_textHeadline;
    public Text m_textMaxHeight;
    public Text m_textCitizens;
    public Text m_textRandom;
    
    /// <summary>
    /// OnButtonClicked acts only in NewspaperAnimationReady, so clicks earlier in the sequence are
    /// ignored.
    /// </summary>
    enum GameOverState
    {
        Started,
        AnimatingNewspaper,
        NewspaperAnimationReady,
        DisplayingTallyScreen,
    }

    private GameOverState m_state;
    /// <summary>
    /// Counts seconds from reaching NewspaperAnimationReady, for the automatic tally screen.
    /// </summary>
    private float m_timeCounter;
    private bool m_isFtueCompleted;
    private Texture2D m_screenShot;

    /// <summary>
    /// Placeholders that UpdateNewspaperTexts replaces in the newspaper fields' existing text.
    /// </summary>
    public const string tagCityName = "[CITYNAME]";
    public const string tagPopulation = "[POPUL]";
    public const string tagMaxHeight = "[MAXHEIGHT]";

	private const string NewspaperTermPrefix = "Newspaper/";
	private const string NewspaperTitleTermPrefix = "Newspaper/Title/";
	public const string CityNameTermPrefix = "CityName/";

    /// <summary>
    /// Dismissed is final: once set, OnReadyToShow no longer moves to Ready and StartRequest does
    /// nothing.
    /// </summary>
    enum EGameOvertImageStatus
    {
        None = 0,
        Requested,
        Ready,
        Displayed,
        Dismissed,
    }
    /// <summary>
    /// Static, and replaced by a new request in each Start.
    /// </summary>
    private static RequestGameOverMessage s_requestGameOverMessage = null;

    /// <summary>
    /// The callbacks update m_status, and RunGameOver polls Status to decide whether to wait, show
    /// the message or go on.
    /// </summary>
    private class RequestGameOverMessage : Services.OnlineServices.RequestImageMessage
    {
        EGameOvertImageStatus m_status;
        public override void OnDismiss()
        {
            m_status = EGameOvertImageStatus.Dismissed;
        }

        /// <summary>
        /// An error ends the wait just like a dismissal, so the sequence continues without a
        /// message.
        /// </summary>
        public override void OnError(string message)
        {
            m_status = EGameOvertImageStatus.Dismissed;
        }

        public override void OnReadyToShow()
        {
            if (m_status == EGameOvertImageStatus.Dismissed) {
                return;
            }
            m_status = EGameOvertImageStatus.Ready;
        }

        public void StartRequest(int gameModeID)
        {
            if (m_status == EGameOvertImageStatus.Dismissed) {
                return;
            }
            Status = EGameOvertImageStatus.Requested;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("gameModeID", gameModeID);
            RequestMessage(8.0f, "GameOverMessage", parameters);
        }

        public EGameOvertImageStatus Status
        {
            get
            {
                return m_status;
            }
            set
            {
                m_status = value;
            }
        }

        public void ShowTheMessage()
        {
            ShowMessage();
            Status = EGameOvertImageStatus.Displayed;
        }
    }

    public void Start()
    {
        m_isFtueCompleted = ProgressionManager.Instance.HasCompletedFTUE();
        MainLoop.Instance.SetMainLoopState(MainLoop.MainLoopState.GameOver);
        // We have completed the game, the auto-save is not required anymore
        GameState.DeleteAutoSave();

        s_requestGameOverMessage = new RequestGameOverMessage();
        // Sends game mode id 0 for free-build levels and 1 otherwise.
        s_requestGameOverMessage.StartRequest(LevelConfig.Instance.IsFreeBuildLevel ? 0 : 1);

        StartCoroutine(RunGameOver());
        HudBuildButtons.Instance.StopDestroyBlock();
    }
	
	/// <summary>
	/// Without a completed FTUE the player gets no tally screen and the scene reloads.
	/// </summary>
	public void OnButtonClicked()
    {
        if (m_state == GameOverSequence.GameOverState.NewspaperAnimationReady)
        {
            if (m_isFtueCompleted == true) {
                ShowTallyScreen();
            } else {
                Loading.Instance.ReloadScene();
            }
        }
    }

    private void ShowTallyScreen()
    {
        m_state = GameOverState.DisplayingTallyScreen;
        BaseMenuManager.Instance.OpenPanelPrefab(m_tallyScreenPrefab);
    }

    /// <summary>
    /// Destroys the HUD objects, the Advisor among them, so none of them stays over the game-over
    /// screens.
    /// </summary>
    public static void DisableHud()
    {
        Destroy(HudBuildButtons.Instance.gameObject);
        Destroy(HudMainButtons.Instance.gameObject);
        Destroy(((HudMenuManager)BaseMenuManager.Instance).m_powerupButtons);
        Destroy(HudInfo.Instance.gameObject);
        Destroy(Advisor.Instance.gameObject);
        Destroy(ScenarioBasics.Instance.GetHeightLimit());
    }

    IEnumerator RunGameOver()
    {
        m_gameOverPanel.SetActive(true);

        Services.Telemetry.GameOver();
        Services.OnlineServices.PostStats();

        // Start music slow down
        AudioManager.Instance.SlowDownMusic(m_gameOverMusicSpeed, m_gameOverMusicSlowdownTine);

        // Hide the HUD
        GameOverSequence.DisableHud();

        // The screenshot is taken 0.2 s later, after the HUD objects destroyed above are gone.
        yield return new WaitForSeconds(0.2f);

        StartCoroutine(TakeScreenShot());

        yield return null;

        // Camera shake
        CameraController cc = Camera.main.GetComponent<CameraController>();
        cc.GameOverShake();

        // Start the grayscale effect
        StartCoroutine(GrayscaleEffect());

        yield return new WaitForSeconds(m_grayscaleWait);

        if (LevelConfig.Instance.IsFreeBuildLevel) {
        m_state = GameOverState.AnimatingNewspaper;
        m_newspaper.SetActive(true);
        UpdateNewspaperTexts();
        yield return new WaitForSeconds(m_newspaperWait);
		}

        // Waits frame by frame while the request is pending, calling HasTimedOut on each pass.
        while (s_requestGameOverMessage.Status == EGameOvertImageStatus.Requested)
        {
            s_requestGameOverMessage.HasTimedOut();
            yield return null;
        }

        // Only a Ready message is shown, and the sequence then waits for its dismissal. Dismissed
        // or None go straight on.
        if (s_requestGameOverMessage.Status == EGameOvertImageStatus.Ready)
        {
            s_requestGameOverMessage.ShowTheMessage();
            while(s_requestGameOverMessage.Status != EGameOvertImageStatus.Dismissed)
            {
                yield return null;
            }
        }

        m_state = GameOverState.NewspaperAnimationReady;

        // Example: with m_showTallyScreenTime 3, the tally screen opens on the first frame more
        // than 3 s after this point, unless a click opened it first. The loop ends once the state
        // is DisplayingTallyScreen.
        if (m_isFtueCompleted == true) {
            while (m_state != GameOverState.DisplayingTallyScreen) {
                yield return null;
                m_timeCounter += Time.deltaTime;
                if (m_timeCounter > m_showTallyScreenTime) {
                    ShowTallyScreen();
                }
            }
        }
    }

    IEnumerator TakeScreenShot()
    {
        // After the frame ends, the main camera's view is rendered into m_renderTexture, then
        // on-screen rendering is restored.
        yield return new WaitForEndOfFrame();

        Camera camera = Camera.main;
        camera.targetTexture = m_renderTexture;
        camera.Render();
        camera.targetTexture = null;
    }

    IEnumerator GrayscaleEffect()
    {
        GameOverGrayscale grayscaleEffect = Camera.main.GetComponent<GameOverGrayscale>();
        grayscaleEffect.enabled = true;
        // The grayscale ramp lasts as long as the music slowdown.
        float totalEffectTime = m_gameOverMusicSlowdownTine;
        float elapsedTime = 0.0f;
        while (elapsedTime < totalEffectTime)
        {
            yield return null;
            elapsedTime += Time.deltaTime;
            // Magnitude rises linearly from 0; for example, with a 2 s slowdown it is 0.25 after
            // 0.5 s. The last step can pass 1, so it is set to exactly 1 after the loop, which is
            // skipped entirely for a duration of 0 or less.
            grayscaleEffect.m_magnitude = elapsedTime / totalEffectTime;
        }
        grayscaleEffect.m_magnitude = 1.0f;
    }

    private void UpdateNewspaperTexts()
    {
        // Formats the date as a long date in the culture of the current localization language.
        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(I2.Loc.LocalizationManager.CurrentLanguageCode);

        m_textDate.text = DateTime.Now.ToString("D", ci);

		string cityName = LevelConfig.Instance.ScenarioName;
		m_textTitle.text = I2.Loc.LocalizationManager.GetTermTranslation(NewspaperTitleTermPrefix + cityName);

		string headLineCityName = I2.Loc.LocalizationManager.GetTermTranslation(CityNameTermPrefix + cityName);
        // Tags are replaced inside each field's current text, so a second call finds no tags and
        // changes nothing.
        m_textHeadline.text = m_textHeadline.text.Replace(tagCityName, headLineCityName);
        m_textMaxHeight.text = m_textMaxHeight.text.Replace(tagCityName, headLineCityName);

        m_textCitizens.text = m_textCitizens.text.Replace(tagPopulation, ResidentialManager.Instance.TotalPopulationReal.ToString());
        m_textMaxHeight.text = m_textMaxHeight.text.Replace(tagMaxHeight, MainLoop.Instance.MaxHeight.ToString());

        // Picks one of four random texts, index 0 to 3, since the integer Range excludes its upper
        // bound.
        string randomText = string.Format("Newspaper/RandomText{0:d}", UnityEngine.Random.Range(0, 4));
		m_textRandom.text  = I2.Loc.LocalizationManager.GetTermTranslation(randomText);
    }
}
}
