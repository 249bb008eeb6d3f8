/*
 * Runs every scene change behind a loading panel that persists across scenes. Public entry points
 * record the target scene name and start LoadSceneCoroutine, optionally with a saved GameState.
 * The coroutine plays the start animation, fades out music and loads an intermediate empty scene
 * so unused assets can be released. It then waits for a minimum hint time and for cloud data,
 * loads the target scene, and hands the MainLoop either the saved state or a clean start. Finally
 * it plays the end animation and hides the panel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Balancity
{
    public class Loading : MonoSingleton<Loading>
    {
        /// <summary>
        /// Intermediate scene loaded between levels so the previous scene is gone before unused
        /// assets are unloaded.
        /// </summary>
        private const string EmptySceneName = "Empty";

        #region LoadingConfig

        [SerializeField]
        private AnimationClip AnimStart;

        [SerializeField]
        private AnimationClip AnimWait;

        [SerializeField]
        private AnimationClip AnimEnd;
        
        [SerializeField]
        GameObject m_loadingPanel;

        [SerializeField]
        UnscaledAnimation m_loadingAnimation;

        /// <summary>
        /// Minimum seconds, in unscaled time, that the wait animation stays up after the start
        /// animation finishes.
        /// </summary>
        [Tooltip("allows showing hints that are readable")]
        [SerializeField]
        float m_minLoaingTime = 0;

        #endregion LoadingConfig

        /// <summary>
        /// True from the first step of LoadSceneCoroutine until the panel is hidden at its end.
        /// </summary>
        private bool m_isLoading = false;
        private string m_sceneName;
        
        public bool GetIsLoading()
        {
            return m_isLoading;
        }

        protected override void SingletonAwake()
        {
            // Unparenting first is required because DontDestroyOnLoad only applies to root
            // objects.
            transform.parent = null;
            DontDestroyOnLoad(this.gameObject);
        }

        public static string GetScenePath(string sceneName)
        {
            // For example, "MainMenu" becomes "Scenes/MainMenu".
            return "Scenes/" + sceneName;
        }

        public string GetLastLoadedSceneName ()
        {
            return m_sceneName;
        }

        public void ReloadScene ()
        {
            // Uses the name recorded by the last LoadScene or LoadGameState. It is null if neither
            // has run yet.
            LoadScene(m_sceneName);
        }

        public void LoadMainMenu()
        {
            LoadScene("MainMenu");
        }

        public void LoadBoot ()
        {
            LoadScene(Boot.SceneName);
        }

        public void StartGame (string sceneName, bool checkAutoSave = true)
        {
            // An autosave is used only if it exists and loads successfully. Otherwise the scene
            // starts fresh.
            if (checkAutoSave && GameState.CheckForAutoSave(sceneName))
            {
                GameState gs = new GameState();
                GameState.LoadResult result = gs.LoadAutoSave(sceneName);
                if (result == GameState.LoadResult.Sucessfull)
                {
                    // Perform AutoLoad with new state
                    LoadGameState(gs);
                    return;
                }
            }

            LoadScene(sceneName);
        }

        private void LoadScene (string sceneName)
        {
            m_sceneName = sceneName;
            StartCoroutine(LoadSceneCoroutine(sceneName, null));
        }

        public void LoadGameState (GameState gs)
        {
            // The scene to load comes from the saved state, not from a caller argument.
            m_sceneName = gs.m_sgei.sceneFileName;
            StartCoroutine(LoadSceneCoroutine(m_sceneName, gs));
        }

        private IEnumerator LoadSceneCoroutine(string sceneName, GameState gsToProcess)
        {
            // If the panel is already showing, the start animation is skipped and the panel goes
            // straight to the wait animation.
            bool wasPanelVisible = m_loadingPanel.activeSelf;
            m_isLoading = true;

            if (!wasPanelVisible)
            {
                m_loadingPanel.SetActive(true);
            }

            if (MonoSingleton<AudioManager>.HasInstance())
            {
                MonoSingleton<AudioManager>.Instance.FadeOutMusic( 1.0f );
            }

            // Gravity is reset to straight down before the next level loads.
            LevelConfig.SetGravityDirection(Vector2.down);

            // One wait object is reused for every polling step in this coroutine.
            WaitForSeconds WaitForLoadingTime = new WaitForSeconds(0.05f);

            if (!wasPanelVisible)
            {
                m_loadingAnimation.Play(AnimStart);
                while (m_loadingAnimation.IsPlaying())
                {
                    yield return WaitForLoadingTime;
                }
            }

            // The deadline is computed after the start animation, so m_minLoaingTime counts from
            // when the wait animation begins.
            float endTimeToShowHints = Time.unscaledTime + m_minLoaingTime;

            m_loadingAnimation.Play(AnimWait);
            // A single-mode load of the empty scene unloads the current level, so the next line
            // can actually free its assets.
            yield return SceneManager.LoadSceneAsync(GetScenePath(EmptySceneName));
            yield return WaitForLoadingTime;
            yield return Resources.UnloadUnusedAssets();
            
            if (MonoSingleton<AudioManager>.HasInstance())
            {
                MonoSingleton<AudioManager>.Instance.ClearActiveClips();
            }

            while (Time.unscaledTime < endTimeToShowHints)
            {
                yield return WaitForLoadingTime;
            }
            // Blocks until online cloud data has finished loading, so the next scene starts with
            // it available.
            while (Balancity.Services.OnlineServices.IsLoadingCloudData())
            {
                yield return WaitForLoadingTime;
            }

            yield return SceneManager.LoadSceneAsync(GetScenePath(sceneName));
            yield return WaitForLoadingTime;
            // Goal progress is restored only in levels whose LevelConfig sets
            // m_usesGlobalFreebuildGlobal.
            if (MonoSingleton<LevelConfig>.HasInstance() && MonoSingleton<LevelConfig>.Instance.m_usesGlobalFreebuildGlobal)
            {
                GoalsManager.Instance.RestoreProgress();
            }

            if (gsToProcess != null)
            {
                // With a saved state, MainLoop is accessed without a HasInstance check. Without
                // one, a clean start happens only if a MainLoop exists.
                MonoSingleton<MainLoop>.Instance.LoadGameState(gsToProcess);
            }
            else if (MonoSingleton<MainLoop>.HasInstance())
            {
                MonoSingleton<MainLoop>.Instance.StartWithCleanState();
            }

            m_loadingAnimation.Play(AnimEnd);
            while (m_loadingAnimation.IsPlaying())
            {
                yield return WaitForLoadingTime;
            }

            m_loadingPanel.SetActive(false);
            m_isLoading = false;
        }
    }
}
