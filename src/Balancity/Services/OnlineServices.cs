using System;
using System.Collections.Generic;
using DeltaDNA;
using UnityEngine;

namespace Balancity.Services
{
    /// <summary>
    /// The game's wrapper over the online back end: stats, friends' heights, cloud data and
    /// image messages through DeltaDNA engagements.
    /// </summary>
    public static class OnlineServices
    {
        /// <summary>
        /// One image message request: ask for an engagement at a decision point, fetch its
        /// images, show it. Subclasses follow it through the hooks.
        /// </summary>
        public abstract class RequestImageMessage
        {
            ImageMessage m_imageMessage;
            float m_deadline;
            bool m_waiting;

            public virtual void OnDismiss()
            {
            }

            public virtual void OnError(string message)
            {
            }

            public virtual void OnReadyToShow()
            {
                ShowMessage();
            }

            /// <summary>
            /// By default goes straight on to RequestImageResources.
            /// </summary>
            public virtual void OnGotResponse(Engagement response)
            {
                RequestImageResources(response);
            }

            protected void RequestMessage(float timeout, string decisionPoint, Dictionary<string, object> parameters = null)
            {
                m_deadline = Time.realtimeSinceStartup + timeout;
                m_waiting = true;
                Engagement engagement = new Engagement(decisionPoint);
                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> parameter in parameters)
                    {
                        engagement.AddParam(parameter.Key, parameter.Value);
                    }
                }
                DDNA.Instance.RequestEngagement(engagement,
                    response =>
                    {
                        if (m_waiting)
                        {
                            OnGotResponse(response);
                        }
                    },
                    exception => Fail(exception.Message));
            }

            /// <summary>
            /// Ends in OnReadyToShow or OnError.
            /// </summary>
            protected void RequestImageResources(Engagement response)
            {
                m_imageMessage = ImageMessage.Create(response);
                if (m_imageMessage == null)
                {
                    Fail("no image message in the engagement");
                    return;
                }
                m_imageMessage.OnDidReceiveResources += () =>
                {
                    if (m_waiting)
                    {
                        m_waiting = false;
                        OnReadyToShow();
                    }
                };
                m_imageMessage.OnDidFailToReceiveResources += Fail;
                m_imageMessage.OnDismiss += args => OnDismiss();
                m_imageMessage.FetchResources();
            }

            /// <summary>
            /// OnDismiss follows when the message is closed.
            /// </summary>
            protected void ShowMessage()
            {
                m_imageMessage.Show();
            }

            /// <summary>
            /// Calls OnError itself once the timeout has passed.
            /// </summary>
            public bool HasTimedOut()
            {
                if (m_waiting && Time.realtimeSinceStartup > m_deadline)
                {
                    Fail("timed out");
                    return true;
                }
                return false;
            }

            private void Fail(string message)
            {
                if (m_waiting)
                {
                    m_waiting = false;
                    OnError(message);
                }
            }
        }

        public static bool Connected
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Same id space as FriendScoreInfo.m_playerId.
        /// </summary>
        public static string UserId
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Posts the player's height and population.
        /// </summary>
        public static void PostStats()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The game keeps its progress on the device: no cloud data is ever being loaded.
        /// </summary>
        public static bool IsLoadingCloudData()
        {
            return false;
        }

        /// <summary>
        /// Debug only.
        /// </summary>
        public static void CreateFullDictionary()
        {
            throw new System.NotImplementedException();
        }

        public static void UpdateFriendHeights(Action<List<FriendScoreInfo>> done)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Answers null when the player has no linked Facebook id.
        /// </summary>
        public static void GetFacebookIdFromUserId(string playerId, Action<string> done)
        {
            throw new System.NotImplementedException();
        }
    }
}
