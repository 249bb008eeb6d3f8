/*
 * Energy block of type PowerPlant carrying a tunable m_polutionFactor, default 1.
 */
using UnityEngine;

namespace Balancity
{
    public class PowerPlant : EnergyBlock
    {
        public float m_polutionFactor = 1.0f;

        public override BlockType GetBlockType()
        {
            return BlockType.PowerPlant;
        }
    }
}
