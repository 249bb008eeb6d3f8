/*
 * A riot target on a platform. On a random timer it tries to start a fire near itself, and when
 * destroyed it leaves a fallen protester behind. RiotManager drives it by calling UpdateRiot every
 * physics step.
 */
using System;
using UnityEngine;


namespace Balancity {
    public class Riot : ChopperTarget {
        public Vector2 m_setFireTimeRange;
        public GameObject m_fallenProtester;
        public float m_setFireRadius = 3f;

        /// <summary>
        /// Time.time at which the next attempt to start a fire is made.
        /// </summary>
        private float m_timeToSetFire;

        protected void Start()
        {
            m_type = Type.Riot;
            // The first fire attempt is scheduled when the object starts.
            ScheduleSetFire();
        }

        protected override void OnTargetDestroyed()
        {
            base.OnTargetDestroyed();

            // Each riot put down adds 1 to the repressor achievement held by RiotManager.
            MonoSingleton<ProgressionManager>.Instance.IncreaseAchievement(MonoSingleton<RiotManager>.Instance.m_repressorAchievement, 1);
        }

        protected void OnDestroy()
        {
            if (MonoSingleton<FallenCitizenManager>.Instance != null) {
                // The protester is spawned with zero velocity and with m_fallenProtester instead
                // of a random citizen prefab.
                MonoSingleton<FallenCitizenManager>.Instance.SpawnCitizenAtPos(transform.position, Vector2.zero, m_fallenProtester);
            }
            if (MonoSingleton<RiotManager>.Instance != null) {
                MonoSingleton<RiotManager>.Instance.UnregisterRiot(this);
            }
        }

        public void UpdateRiot()
        {
            if (m_timeToSetFire <= Time.time)
            {
                // Tries to light a block within m_setFireRadius and reschedules whether or not a
                // block is found.
                MonoSingleton<FireMgr>.Instance.StartFireAtPos(transform.position, m_setFireRadius);
                ScheduleSetFire();

            }
        }

        private void ScheduleSetFire()
        {
            // For example, a range of (5,10) gives the next attempt 5 to 10 seconds from now.
            m_timeToSetFire = Time.time + UnityEngine.Random.Range(m_setFireTimeRange.x, m_setFireTimeRange.y);
        }

        [Serializable]
        public class SavingData
        {
            public float m_posX;
            public float m_posY;
            public float m_timeToSetFire;
        }

        /// <summary>
        /// The fire time is stored as seconds remaining, and Load adds it to the current clock.
        /// </summary>
        public void Save(SavingData riotData)
        {
            var pos = transform.position;
            riotData.m_posX = pos.x;
            riotData.m_posY = pos.y;
            riotData.m_timeToSetFire = m_timeToSetFire - Time.time;
        }

        public void Load(SavingData riotData)
        {
            m_timeToSetFire = Time.time + riotData.m_timeToSetFire;
        }
    }
}
