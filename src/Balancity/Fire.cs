/*
 * A fire target attached to one burning block. It holds the times at which it spreads and burns
 * out, and saves them as seconds remaining so they survive a reload.
 */
using System;
using UnityEngine;

namespace Balancity {

    public class Fire : ChopperTarget {
        
        [NonSerialized]
        public float m_spreadTime;
        [NonSerialized]
        public float m_destroyTime;
        [NonSerialized]
        public BaseBlock m_blockInFire;

        protected void Start()
        {
            m_type = Type.Fire;
        }

        protected override void OnTargetDestroyed()
        {
            base.OnTargetDestroyed();

            // Each extinguished fire adds 1 to the fire-fighter achievement that FireMgr holds.
            MonoSingleton<ProgressionManager>.Instance.IncreaseAchievement(MonoSingleton<FireMgr>.Instance.m_fireFighterAchievement, 1);
        }

        protected void OnDestroy()
        {
            // Clears the block's link to this fire, and removes the fire from the manager's list
            // when a manager instance exists.
            if (m_blockInFire != null) {
                m_blockInFire.SetInFire(null);
            }
            if (MonoSingleton<FireMgr>.Instance != null) {
                MonoSingleton<FireMgr>.Instance.UnregisterFire(this);
            }
        }

        [Serializable]
        public class SavingData
        {
            public float m_spreadTime;
            public float m_destroyTime;
            public int m_blockInFireId;
        }

        public void Save(SavingData fireData)
        {
            fireData.m_blockInFireId = m_blockInFire.BlockID;
            // For example, a destroyTime of 130 with the clock at 100 saves 30. Loading when the
            // clock reads 5 gives 35.
            fireData.m_destroyTime = m_destroyTime - Time.time;
            fireData.m_spreadTime = m_spreadTime - Time.time;
        }

        public void Load(SavingData fireData)
        {
            m_destroyTime = fireData.m_destroyTime + Time.time;
            m_spreadTime = fireData.m_spreadTime + Time.time;
        }
    }
}
