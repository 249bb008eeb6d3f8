/*
 * Base data asset for a booster: an id, icons, and the block type and level it targets, plus a
 * game-start hook that subclasses override to apply their effect.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "Basic_new", menuName = "BalancityBoosters/BoosterBasic")]
    public class BoosterBase : ScriptableObject
    {
        [Header("Booster Basics")]
        public string m_boosterId;

        public Sprite m_selectedIcon;
        public Sprite m_icon;

        public BlockType m_blockType;
        public int m_level;

        public void ValidateBoosterId()
        {
            // A null or empty id gets one generated by the booster vault, which starts from the
            // asset name.
            if (m_boosterId == null || m_boosterId.Length < 1)
            {
                m_boosterId = BoosterVault.Instance.GetNewBoosterId(this);
            }
        }

        public virtual void onStartGame()
        { }
    }
}
