/*
 * Fills a reward widget's name text and icon image. Both serialized references must be assigned in
 * the editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockableRewardWidget : MonoBehaviour
{
    [SerializeField]
    private Text m_unlockableName;
    [SerializeField]
    private Image m_unlockableImage;

    public void SetupUnlockableReward(string title, Sprite unlockableIcon)
    {
        m_unlockableImage.sprite = unlockableIcon;
        m_unlockableName.text = title;
    }
}
