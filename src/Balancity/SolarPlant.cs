/*
 * A power-producing block that heats blocks touching its trigger. Each block tagged "Block" that
 * enters is registered with the SolarPlantManager, together with this plant's heating time. The
 * block is also remembered locally so it can be unregistered when it leaves or when the plant is
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    public class SolarPlant : EnergyBlock
    {
        /// <summary>
        /// Seconds a touching block heats before it catches fire. The manager passes this value on
        /// to each OverHeatBlock.
        /// </summary>
        [Header("Solar Plant")]
        [SerializeField]
        private float m_blockHeatingTime = 3.0f;

        // A list of all the blocks above the solar plant
        private LinkedList<BaseBlock> m_burningBlocks = new LinkedList<BaseBlock>();

        public override BlockType GetBlockType()
        {
            return BlockType.SolarPlant;
        }

        private void OnTriggerEnter2D (Collider2D other)
        {
            if (other.tag == "Block")
            {
                BaseBlock block = other.gameObject.GetComponent<BaseBlock>();
                if (block != null)
                {
                    // It is done this way instead of inverted dependency, because the control muse always
                    // be from the SolarPlant
                    MonoSingleton<SolarPlantManager>.Instance.RegisterBurningBlock(block, m_blockHeatingTime);
                    // A block entering twice is added twice, both here and in the manager.
                    m_burningBlocks.AddLast(block);
                }
            }
        }

        private void OnTriggerExit2D (Collider2D other)
        {
            if (other.tag == "Block")
            {
                BaseBlock block = other.gameObject.GetComponent<BaseBlock>();
                if (block != null)
                {
                    // LinkedList.Remove drops only the first matching entry.
                    m_burningBlocks.Remove(block);
                    MonoSingleton<SolarPlantManager>.Instance.UnregisterBurningBlock(block);
                }
            }
        }

        protected void OnDestroy()
        {
            // Dummy instances never registered blocks, so they also skip base.OnDestroy.
            if (m_isDummy)
                return;

            if (MonoSingleton<SolarPlantManager>.Instance != null)
            {
                foreach (BaseBlock block in m_burningBlocks)
                {
                    // Null checks skip blocks that were already destroyed.
                    if (block != null)
                        MonoSingleton<SolarPlantManager>.Instance.UnregisterBurningBlock(block);
                }
            }

            base.OnDestroy();
        }
    }
}
