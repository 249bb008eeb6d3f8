// Stand-in for the DeltaDNA SDK's image messages (DeltaDNA.ImageMessage): Create answers null
// unless the engagement's JSON holds an "image" (never, since engagements answer with no
// message); a created message fetches at once and shows by logging.
using System;
using UnityEngine;

namespace DeltaDNA
{
    public class ImageMessage
    {
        public class EventArgs : System.EventArgs
        {
        }

        private readonly Engagement m_engagement;
        private bool m_ready;

        public event Action OnDidReceiveResources;
        public event Action<string> OnDidFailToReceiveResources;
        public event Action<EventArgs> OnDismiss;

        private ImageMessage(Engagement engagement)
        {
            m_engagement = engagement;
        }

        /// <summary>
        /// Null when the engagement carries no image message.
        /// </summary>
        public static ImageMessage Create(Engagement engagement)
        {
            if (engagement == null || engagement.JSON == null || !engagement.JSON.ContainsKey("image"))
            {
                return null;
            }
            return new ImageMessage(engagement);
        }

        /// <summary>
        /// There is nothing to download: raises OnDidReceiveResources at once.
        /// </summary>
        public void FetchResources()
        {
            m_ready = true;
            if (OnDidReceiveResources != null)
            {
                OnDidReceiveResources();
            }
        }

        public void Show()
        {
            if (!m_ready)
            {
                Debug.LogWarning("[DDNA] image message shown before its resources were fetched");
                return;
            }
            Debug.Log("[DDNA] showing image message for " + m_engagement.DecisionPoint);
        }
    }
}
