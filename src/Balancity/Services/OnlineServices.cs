using System;
using System.Collections.Generic;
using DeltaDNA;
using OnlineBackend;
using UnityEngine;

namespace Balancity.Services
{
    /// <summary>
    /// The game's wrapper over the online back end: stats, friends' heights, cloud data and
    /// image messages through DeltaDNA engagements.
    /// </summary>
    public static class OnlineServices
    {
        // The back end's id of this device's player; null until Init has logged in.
        private static string m_userId;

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
            get { return m_userId != null; }
        }

        /// <summary>
        /// Same id space as FriendScoreInfo.m_playerId.
        /// </summary>
        public static string UserId
        {
            get { return m_userId; }
        }

        /// <summary>
        /// Called once at boot: the back end gives this device its player id.
        /// </summary>
        public static void Init()
        {
            GameServer.LoginWithDevice(SystemInfo.deviceUniqueIdentifier, playerId => m_userId = playerId);
        }

        /// <summary>
        /// Links the player to the Facebook account just logged in, so friends find each other.
        /// </summary>
        public static void LinkFacebook(string facebookId)
        {
            GameServer.LinkFacebook(m_userId, facebookId);
        }

        /// <summary>
        /// Posts the player's height and population; only levels with a height leaderboard
        /// (the free build) count.
        /// </summary>
        public static void PostStats()
        {
            if (MonoSingleton<LevelConfig>.Instance.HasMaxHeightLeaderboard)
            {
                GameServer.PostStats(m_userId, MonoSingleton<MainLoop>.Instance.MaxHeight, MonoSingleton<ResidentialManager>.Instance.TotalPopulationReal);
            }
        }

        /// <summary>
        /// The game keeps its progress on the device: no cloud data is ever being loaded.
        /// </summary>
        public static bool IsLoadingCloudData()
        {
            return false;
        }

        /// <summary>
        /// Debug only: prints every live-tunable value of the configuration (the global config,
        /// its store and camera settings) as the dictionary the live data would overwrite.
        /// </summary>
        public static void CreateFullDictionary()
        {
            GlobalConfig config = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            Welsarex.JALVIRIATools.Object2Dictionary(config, "GlobalConfig", dictionary, true);
            Welsarex.JALVIRIATools.Object2Dictionary(config.GetStoreConfig(), "StoreConfig", dictionary, true);
            Welsarex.JALVIRIATools.Object2Dictionary(config.GetCameraConfig(), "CameraConfig", dictionary, true);
            foreach (KeyValuePair<string, string> entry in dictionary)
            {
                Debug.Log(entry.Key + " = " + entry.Value);
            }
        }

        /// <summary>
        /// The player's own score and those of the Facebook friends who play.
        /// </summary>
        public static void UpdateFriendHeights(Action<List<FriendScoreInfo>> done)
        {
            GameServer.GetFriendScores(m_userId, players =>
            {
                List<FriendScoreInfo> scores = new List<FriendScoreInfo>();
                foreach (Player player in players)
                {
                    scores.Add(new FriendScoreInfo { m_playerId = player.PlayerId, m_playerScore = player.BestHeight });
                }
                done(scores);
            });
        }

        /// <summary>
        /// Answers null when the player has no linked Facebook id.
        /// </summary>
        public static void GetFacebookIdFromUserId(string playerId, Action<string> done)
        {
            GameServer.GetFacebookId(playerId, done);
        }
    }
}
