/*
 * Booster that, at game start, registers its prefab with the level's block setup as the override
 * for its block type and level; a null prefab does nothing.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "Override_new", menuName = "BalancityBoosters/BoosterOverrideBlock")]
    public class BoosterOverrideBlock : BoosterBase
    {
        public GameObject m_prefab;

        override public void onStartGame()
        {
            if (m_prefab != null)
            {
                LevelConfig.Instance.GetBlocksSetup().AddBlockOverride(m_blockType, m_level, m_prefab);
            }
        }
    }
}
