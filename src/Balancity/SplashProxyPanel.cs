/*
 * Gates the splash screen behind a remote splash-image message. A static request moves through
 * ESplashImageStatus as its callbacks arrive, and this panel's Update polls that status each
 * frame. While the request is pending, loading or displayed, Update returns early. Once it is
 * dismissed, or if StartSplashImageRequest was never called, the panel opens SplashPanel the first
 * time in the app's run and goes straight to the main menu on later visits.
 */
using UnityEngine;
using Balancity.Services;
using DeltaDNA;

namespace Balancity
{
    public class SplashProxyPanel : BaseMenuPanel
    {
        private enum ESplashImageStatus
        {
            None,
            Requested,
            GotResponse,
            RequestedImageResources,
            Displayed,
            Dismissed
        }
        /// <summary>
        /// Callbacks only record state. The follow-up step of requesting image resources is driven
        /// from the panel's Update rather than from a callback.
        /// </summary>
        private class RequestSplashMessage : OnlineServices.RequestImageMessage
        {
            Engagement m_response;
            ESplashImageStatus m_status;
            public override void OnDismiss()
            {
                m_status = ESplashImageStatus.Dismissed;
            }

            public override void OnError(string message)
            {
                // An error is treated like a dismissal so the splash flow continues instead of
                // waiting.
                m_status = ESplashImageStatus.Dismissed;
            }

            public override void OnGotResponse(Engagement response)
            {
                m_status = ESplashImageStatus.GotResponse;
                m_response = response;
            }

            public override void OnReadyToShow()
            {
                // A message dismissed before its resources were ready is not shown.
                if (m_status == ESplashImageStatus.Dismissed)
                    return;
                ShowMessage();
                m_status = ESplashImageStatus.Displayed;
            }

            public void StartRequest()
            {
                if (m_status == ESplashImageStatus.Dismissed)
                    return;
                // Status is set to Requested before the request call, so a callback fired during
                // RequestMessage overwrites it rather than being overwritten.
                s_requestSplashMsg.Status = ESplashImageStatus.Requested;
                s_requestSplashMsg.RequestMessage(8.0f, "splashMessage");
            }

            public void ProceedToRequestImageResources()
            {
                // Status leaves GotResponse before resources are requested, so Update triggers
                // this only once per response.
                m_status = ESplashImageStatus.RequestedImageResources;
                RequestImageResources(m_response);
            }

            public ESplashImageStatus Status
            {
                get
                {
                    return m_status;
                }
                set {
                    m_status = value;
                }
            }
        }

        /// <summary>
        /// Per-instance flag, so each panel instance picks its destination only once.
        /// </summary>
        bool m_selectedPanel;
        [SerializeField] SplashPanel m_splashPanel;
        [SerializeField] private AudioClip m_music;
        /// <summary>
        /// Static, so only the first pass through this panel in the app's run opens SplashPanel.
        /// </summary>
        static private bool m_shownSplash = false;
        static RequestSplashMessage s_requestSplashMsg;

        override public void OnEnterPanel()
        {
            base.OnEnterPanel();
            MonoSingleton<AudioManager>.Instance.PlayMusic(m_music);
        }

        public static void StartSplashImageRequest()
        {
            // Start request splash image

            s_requestSplashMsg = new RequestSplashMessage();
            s_requestSplashMsg.StartRequest();
        }

        void Update()
        {
            if (s_requestSplashMsg != null)
            {
                switch (s_requestSplashMsg.Status)
                {
                    case ESplashImageStatus.None:
                        return;
                    case ESplashImageStatus.Requested:
                        // While waiting in Requested or RequestedImageResources, HasTimedOut is
                        // polled each frame. Its result is not used here.
                        s_requestSplashMsg.HasTimedOut();
                        return;
                    case ESplashImageStatus.GotResponse:
                        s_requestSplashMsg.ProceedToRequestImageResources();
                        return;
                    case ESplashImageStatus.RequestedImageResources:
                        s_requestSplashMsg.HasTimedOut();
                        return;
                    case ESplashImageStatus.Displayed:
                        return;
                    case ESplashImageStatus.Dismissed:
                        // Only Dismissed falls through to the panel selection below. Every other
                        // status keeps the panel waiting.
                        break;
                }
            }
            if (!m_selectedPanel)
            {
                m_selectedPanel = true;
                if (!m_shownSplash)
                { 
                    m_shownSplash = true;
                    MonoSingleton<BaseMenuManager>.Instance.OpenPanel(m_splashPanel);
                }
                else
                {
                    m_splashPanel.GoToMainMenu();
                }
            }
        }
    }
}
