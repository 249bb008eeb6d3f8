/*
 * Draws a fillable bar by adding a child Image named FillBar in Start, placed and sized like this
 * object's RectTransform, and then lets callers set its fill fraction and tint.
 */
using UnityEngine;
using UnityEngine.UI;

 
namespace Balancity
{
    public class ProgressBar : MonoBehaviour
    {
        private Image m_fillImage;

        //sprite for the bar
        public Sprite m_fillSprite;

        // Use this for initialization
        public void Start()
        {
            //create the fill bar component and set its properties
            GameObject fill = new GameObject("FillBar");
            // Assigning parent keeps the world transform, so localScale is reset to one below.
            fill.transform.parent = transform;
            m_fillImage = fill.AddComponent<Image>();


            RectTransform fillRect = fill.GetComponent<RectTransform>();
            RectTransform rect = GetComponent<RectTransform>();
            // Copies the anchors, size and position so the fill lies exactly over the parent's
            // rectangle.
            fillRect.anchoredPosition = rect.anchoredPosition;
            fillRect.anchorMin = rect.anchorMin;
            fillRect.anchorMax = rect.anchorMax;
            fillRect.sizeDelta = rect.sizeDelta;
            fillRect.position = rect.position;
            fillRect.localScale = Vector3.one;

            m_fillImage.sprite = m_fillSprite;
            m_fillImage.type = Image.Type.Filled;
            m_fillImage.fillMethod = m_filleMethod;
            // The bar starts half full until UpdateValue is called.
            m_fillImage.fillAmount = .5f;
            m_fillImage.fillOrigin = 0;
            
            m_fillImage.color= m_fillSpriteColor;
        }

        /// <summary>
        /// Read only in Start, so changing it later does not affect an existing bar.
        /// </summary>
        public UnityEngine.UI.Image.FillMethod m_filleMethod;
        public Color m_fillSpriteColor= Color.white;

        /// <summary>
        /// Start must have run first, because Start creates m_fillImage.
        /// </summary>
        public void UpdateValue(float value)
        {
            {
                m_fillImage.fillAmount = value;
            }
        }

        public void UpdateColor(Color color)
        {
            {
                m_fillImage.color = color;
            }
        }
    }
}
