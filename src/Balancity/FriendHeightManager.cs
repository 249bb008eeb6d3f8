/*
 * Polls online services for friends' height scores on a fixed real-time interval and keeps one
 * on-screen marker per qualifying friend. LateUpdate drives everything: it sends the score
 * request, and the request's callback discards any existing markers and stores the returned list.
 * Markers are then built only while online services and Facebook are both connected and a list is
 * stored, and they are destroyed otherwise. While markers exist they are refreshed every frame.
 * The component destroys its own object in Start when the level has no max-height leaderboard.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Balancity
{
    public class FriendScoreInfo
    {
        public string m_playerId;
        public int m_playerScore;
    }

    public class FriendHeightManager : MonoSingleton<FriendHeightManager> 
    {
        [SerializeField]
        public GameObject m_friendMarkerTemplate;

        [SerializeField]
        public Canvas m_canvas;

        [SerializeField]
        public float m_friendScoresUpdateTime = 60.0f;

        private List<FriendScoreInfo> m_scores = null;

        private List<FriendHeightMarker> m_markers = null;

        /// <summary>
        /// Starts at 0, so the first LateUpdate requests scores immediately.
        /// </summary>
        private float m_nextScoresUpdate;

        // Use this for initialization
        void Start()
        {
            if (!MonoSingleton<LevelConfig>.Instance.HasMaxHeightLeaderboard)
            {
                Destroy(gameObject);
            } 
        }

        void LateUpdate()
        {
            if (m_nextScoresUpdate < Time.realtimeSinceStartup)
            {
                // Clearing the markers here lets the next frame's null check rebuild them from the
                // new list.
                Services.OnlineServices.UpdateFriendHeights((List<FriendScoreInfo> scores) =>
                {
                    if (m_markers != null)
                    {
                        DestroyMarkers();
                    }
                    m_scores = scores;
                });
                // The next request is timed from when this one is sent, not from when it answers;
                // with the default 60, a request at 10 seconds schedules the next at 70.
                m_nextScoresUpdate = Time.realtimeSinceStartup + m_friendScoresUpdateTime;
            }

            // A missing connection tears down existing markers, and a later frame with a
            // connection rebuilds them from the stored scores.
            if (Services.OnlineServices.Connected && m_scores != null && FacebookConnection.IsConnected())
            {
                if (m_markers == null)
                {
                    CreateMarkers();
                }
            }
            else
            {
                if (m_markers != null)
                {
                    DestroyMarkers();
                }
            }

            
            if (m_markers != null)
            {
                UpdateMarkers();
            }
        }

        private void CreateMarkers()
        {
            m_markers = new List<FriendHeightMarker>();
            // The local user's own entry is skipped, and so is any score of zero or below, so
            // these get no marker.
            foreach (var info in m_scores)
            {
                string playerId = info.m_playerId;
                if (playerId == Services.OnlineServices.UserId)
                {
                    continue;
                }
                int score = info.m_playerScore;
                if (score <= 0)
                {
                    continue;
                }

                var markerGO = Instantiate(m_friendMarkerTemplate, Vector3.zero, Quaternion.identity);
                // The marker is parented to the canvas and its scale reset, so it is laid out in
                // canvas space.
                markerGO.transform.parent = m_canvas.transform;
                markerGO.transform.localScale = new Vector3(1, 1, 1);
                var marker = markerGO.GetComponent<FriendHeightMarker>();
                if (marker == null)
                {
                    return;
                }

                marker.InitMarker(info, m_canvas);
                m_markers.Add(marker);
            }
        }

        private void DestroyMarkers()
        {
            foreach (var marker in m_markers)
            {
                Destroy(marker.gameObject);
            }
            m_markers.Clear();
            // LateUpdate tests for null, not for an empty list, to decide when to recreate
            // markers, so the field must be nulled here.
            m_markers = null;
        }

        private void UpdateMarkers()
        {
            foreach (var marker in m_markers)
            {
                marker.UpdateMarker();
            }
        }
    }

}
