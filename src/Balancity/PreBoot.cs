using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Balancity
{
    /// <summary>
    /// This class deals with loading the Boot scene additively, so
    /// that we don't have to deal with loading the first scene with a
    /// loading panel. So if you run the game from the MainMenu scene
    /// for testing, the Boot will handle things.
    /// </summary>
    public class PreBoot : MonoBehaviour
    {
        /// <summary>
        /// Shown at once and never hidden here; it is assumed the Boot scene takes over the loading
        /// display.
        /// </summary>
        [SerializeField]
        GameObject m_loadingPanel;

        void Start()
        {
            // Turns off all logging for the whole session.
            Debug.unityLogger.logEnabled = false;

            StartCoroutine(PreBootSequence());
        }

        IEnumerator PreBootSequence()
        {
            m_loadingPanel.SetActive(true);
            yield return new WaitForSeconds(0.5f);     // Wait a bit so the player doesn't see the main menu flashing
            yield return SceneManager.LoadSceneAsync(Boot.SceneName, LoadSceneMode.Additive);
           
            // Removes only this object; the additively loaded Boot scene stays.
            Destroy( gameObject );
        }
    }
}
