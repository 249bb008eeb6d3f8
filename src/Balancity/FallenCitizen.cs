using System;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// A citizen thrown off a block, waiting for the hospital helicopter.
    /// </summary>
    public class FallenCitizen : ChopperTarget
    {
        [Serializable]
        public class SavingData
        {
            public float m_posX;
            public float m_posY;
            public float m_rotZ;
            public float m_velX;
            public float m_velY;
        }

        /// <summary>
        /// Position, z rotation and body velocity.
        /// </summary>
        public void Save(SavingData data)
        {
            throw new System.NotImplementedException();
        }

        public void Load(SavingData data)
        {
            throw new System.NotImplementedException();
        }
    }
}
