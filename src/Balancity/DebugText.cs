/*
 * Debug label that follows a block: it is created at the block's world pivot with a fixed colour,
 * and each UpdateInfo moves it to the pivot and replaces its text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class DebugText : DebugInfo
    {
        private Text m_text;
        public static DebugText CreateInfo(BaseBlock parent, Color color)
        {
            GameObject ins = Instantiate(MonoSingleton<CheatsManager>.Instance.m_debugTextPrefab, parent.GetWorldPivot(), Quaternion.identity);
            ins.transform.SetParent(MonoSingleton<CheatsManager>.Instance.transform);

            DebugText result = ins.GetComponent<DebugText>();
            // The prefab must carry both DebugText and Text components; the colour is set only
            // here.
            result.m_text = ins.GetComponent<Text>();
            result.m_text.color = color;

            result.m_parent = parent;

            return result;
        }

        public void UpdateInfo(string textToShow)
        {
            transform.position = m_parent.GetWorldPivot();
            m_text.text = textToShow;
        }

        BaseBlock m_parent;
    }

}
