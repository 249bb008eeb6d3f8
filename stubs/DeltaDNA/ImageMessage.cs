// Stand-in for the DeltaDNA SDK's image messages (DeltaDNA.ImageMessage): Create answers null
// unless the engagement's JSON holds an "image" (never, since engagements answer with no
// message); a created message fetches at once and shows by logging, and Close dismisses it.
using System;
using UnityEngine;

namespace DeltaDNA
{
    public class ImageMessage
    {
        public class EventArgs : System.EventArgs
        {
            public EventArgs(string id, string type, object value)
            {
                ID = id;
                ActionType = type;
                ActionValue = value;
            }

            public string ID { get; private set; }
            public string ActionType { get; private set; }
            public object ActionValue { get; private set; }
        }

        private readonly Engagement m_engagement;
        private bool m_ready;
        private bool m_showing;

        public event Action OnDidReceiveResources;
        public event Action<string> OnDidFailToReceiveResources;
        public event Action<EventArgs> OnDismiss;
        public event Action<EventArgs> OnAction;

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

        public bool IsReady()
        {
            return m_ready;
        }

        public bool IsShowing()
        {
            return m_showing;
        }

        public void Show()
        {
            if (!m_ready)
            {
                Debug.LogWarning("[DDNA] image message shown before its resources were fetched");
                return;
            }
            m_showing = true;
            Debug.Log("[DDNA] showing image message for " + m_engagement.DecisionPoint);
        }

        /// <summary>
        /// Closes a shown message, raising OnDismiss.
        /// </summary>
        public void Close()
        {
            if (!m_showing)
            {
                return;
            }
            m_showing = false;
            if (OnDismiss != null)
            {
                OnDismiss(new EventArgs(m_engagement.DecisionPoint, "dismiss", null));
            }
        }

        /// <summary>
        /// Stand-in only: a tap on the shown message's action; raises OnAction and closes it.
        /// </summary>
        public void StandInTapAction(string actionType, object actionValue)
        {
            if (!m_showing)
            {
                return;
            }
            m_showing = false;
            if (OnAction != null)
            {
                OnAction(new EventArgs(m_engagement.DecisionPoint, actionType, actionValue));
            }
        }
    }
}
