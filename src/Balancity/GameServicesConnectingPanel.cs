/*
 * Signs in to game services half a second, in real time, after the enter transition. It saves the
 * result as the auto sign-in preference, shows an error box on failure and closes the panel either
 * way.
 */
using System.Collections;
using UnityEngine;

namespace Balancity
{
    public class GameServicesConnectingPanel : BaseMenuPanel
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

        	Services.GameServices.SignIn(OnLoginFinished);
        }

        private void OnLoginFinished(bool success)
        {
            // A failed sign-in turns auto sign-in off, and a successful one turns it on.
            PlayerProfile.AutoSignInGameServices = success;

            if (!success)
            {
                m_messageBoxError.OpenMessageBox();
            }
            ClosePanel();
        }
    }
}
