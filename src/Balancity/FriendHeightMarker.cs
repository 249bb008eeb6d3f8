/*
 * Shows one friend's score as a marker placed at the screen height matching that score. InitMarker
 * stores the info and canvas, then asynchronously looks up the friend's Facebook id, picture and
 * name. The marker stays hidden until the picture arrives. UpdateMarker, called each frame by the
 * manager, positions the marker and sets its label, but does nothing while the click animation
 * runs. A click brings the marker to the front, enlarges its picture and shows its name for two
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Balancity
{
    public class FriendHeightMarker : MonoBehaviour
    {
        [SerializeField]
        private Image m_picture;

        [SerializeField]
        private Text m_nameText;

        private FriendScoreInfo m_info;
        private Canvas m_canvas;
        
        /// <summary>
        /// Set only by the picture callback, and it decides whether UpdateMarker shows or hides the
        /// marker.
        /// </summary>
        private bool m_pictureReady = false;

        private bool m_animationEnabled = false;

        private string m_name;

        private RectTransform m_rectTransform;

        public void InitMarker(FriendScoreInfo info, Canvas canvas)
        {
            m_info = info;
            m_canvas = canvas;

            m_rectTransform = GetComponent<RectTransform>();

            Services.OnlineServices.GetFacebookIdFromUserId(m_info.m_playerId, (facebookId) =>
            {
                // With a null id no picture is requested, so the marker stays hidden.
                if (facebookId != null)
                {
                    FacebookConnection.GetProfiePicture(facebookId, (sprite) =>
                    {
                        // The marker may be destroyed before the picture arrives.
                        if (sprite != null && m_picture != null)
                        {
                            m_picture.sprite = sprite;
                            m_pictureReady = true;
                        }
                    });

                    // Until the name arrives, m_name is null and the label shows only the score.
                    FacebookConnection.GetProfieName(facebookId, (name) =>
                    {
                        if (name != null)
                        {
                            m_name = name;
                        }
                    });
                }
            } );
        }

        public void UpdateMarker()
        {
            // Returning here keeps the animation's layering and scale from being overwritten by
            // the per-frame update.
            if (m_animationEnabled)
            {
                return;
            }

            if (!m_pictureReady)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);

            var height = MainLoop.GameHeightToWorldPos(m_info.m_playerScore);
            var screenPos = Camera.main.WorldToScreenPoint(new Vector3(0, height, 0.0f));
            // Dividing by scaleFactor turns the pixel y into canvas units; for example, screen y
            // 400 with a scale factor of 2 gives an anchored y of 200.
            m_rectTransform.anchoredPosition = new Vector2(0.0f, screenPos.y / m_canvas.scaleFactor);

            m_nameText.text = m_info.m_playerScore + "m     " + m_name;
        }

        public void OnButtonClick()
        {
            StartCoroutine(ShowNameAnimation());
        }

        private IEnumerator ShowNameAnimation()
        {
            m_animationEnabled = true;
            // Making it the last sibling draws it above the other markers on the canvas.
            m_rectTransform.SetSiblingIndex(m_rectTransform.parent.childCount - 1);           
            m_nameText.gameObject.SetActive(true);
            m_picture.rectTransform.localScale = new Vector2(1.5f, 1.5f);
            yield return new WaitForSeconds(2.0f);
            m_nameText.gameObject.SetActive(false);
            m_picture.rectTransform.localScale = Vector2.one;
            m_animationEnabled = false;
        }
    }
}
