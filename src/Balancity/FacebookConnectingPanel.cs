/*
 * Starts a Facebook login half a second after the enter transition finishes, timed in real time so
 * a zero timeScale does not stall it. It opens an error box on failure and closes the panel
 * whatever the result.
 */
using System.Collections;
using UnityEngine;

namespace Balancity
{
    public class FacebookConnectingPanel : BaseMenuPanel
    {
        [SerializeField]
        private MessageBox m_messageBoxError;

        public override void OnEnterTransitionFinished()
        {
            base.OnEnterTransitionFinished();

            StartCoroutine(StartLoginCoroutine());
        }

        private IEnumerator StartLoginCoroutine()
        {
            yield return new WaitForSecondsRealtime(0.5f);

            FacebookConnection.Login(OnLoginFinished);
        }

        private void OnLoginFinished(bool success)
        {
            if (!success)
            {
                m_messageBoxError.OpenMessageBox();
            }
            ClosePanel();
        }
    }
}
