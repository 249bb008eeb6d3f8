/*
 * Schedules random fires in the city and advances every burning fire each physics step, keeping
 * the fire sound, HUD alert and arsonist achievement in line with how many burn. Nothing runs
 * until Init sets the first timer. A new fire goes on a block found by MainLoop, is parented to it
 * and gets spread and burn-out times. When it spreads, it tries to ignite a block within
 * m_fireSpreadingRadius, and when it burns out its block is destroyed. Fires leave the list
 * through UnregisterFire, and Save/Load store every timer as seconds remaining.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity {
    public class FireMgr : MonoSingleton<FireMgr> {
        public int m_neroAchievementFires = 50;
        public float m_fireSpreadingRadius = 3f;
        public float m_fireStationSafeRadius = 7f;
        public AudioClip m_fireLoopSound;
        public GameObject m_fireVFX;
        public Vector2 m_fireTimerRange;
        public Vector2 m_fireSpreadingTimerRange;
        [Header("Achievements")]
        public Achievement m_fireFighterAchievement;
        public Achievement m_neroAchievement;

        /// <summary>
        /// Time.time at which the next random fire is started.
        /// </summary>
        private float m_nextFireTimeStamp;
        private List<Fire> m_fires;
        private AudioSource m_fireSFX;
        /// <summary>
        /// Stays false until Init, and FixedUpdate does nothing before then.
        /// </summary>
        private bool m_init;

        protected override void SingletonAwake()
        {
            m_fires = new List<Fire>();
        }

        public int GetFireCount()
        {
            return m_fires.Count;
        }

        private void CalculateNextFireTime()
        {
            var minMax = m_fireTimerRange;

            // The range is divided by the level's frequency factor. A range of (20,40) with factor
            // 2 gives 10 to 20 seconds from now. With factor 0, float division gives infinity, so
            // the time is never reached.
            m_nextFireTimeStamp = Time.time + UnityEngine.Random.Range(minMax.x, minMax.y) * (1f / MonoSingleton<LevelConfig>.Instance.m_firesFrequencyFactor);
        }

        public void Init()
        {
            m_init = true;
            CalculateNextFireTime();
        }

        /// <summary>
        /// Fires due to spread are collected during the loop and ignited after it, because igniting
        /// adds to m_fires, which cannot change inside its own foreach. The list is reused every
        /// step and cleared after use.
        /// </summary>
        private List<Fire> firesToSpread = new List<Fire>();

        private void FixedUpdate()
        {
            if (!m_init)
            {
                return;
            }

            float now = Time.time;

            // Start new fires
            if (m_nextFireTimeStamp <= now &&
                MonoSingleton<LevelConfig>.Instance.m_firesEnabled &&
                MonoSingleton<MainLoop>.Instance.State == MainLoop.MainLoopState.Playing)
            {
                // The timer is reset before the attempt, so a failed search for a block still
                // waits a full new interval.
                CalculateNextFireTime();
                StartFire();
            }

            foreach (var fire in m_fires)
            {
                // Reset every step because the fire is a child of its block, keeping it upright
                // and unscaled whatever the block's rotation or scale.
                fire.transform.rotation = Quaternion.identity;
                fire.transform.localScale = Vector3.one;
                // Spread fire
                if (fire.m_spreadTime <= now)
                {
                    // The spread timer is reset when the fire is queued, so each fire spreads at
                    // most once per interval.
                    fire.m_spreadTime = now + UnityEngine.Random.Range(m_fireSpreadingTimerRange.x, m_fireSpreadingTimerRange.y);
                    firesToSpread.Add(fire);
                }

                // Destroy block
                if (fire.m_destroyTime <= now)
                {
                    // It will destroy the fire too
                    fire.m_blockInFire.DestroyBlock(true);
                }
            }

            foreach (var fire in firesToSpread)
            {
                // Spreading searches for a block around the burning fire's position within the
                // spreading radius.
                StartFireAtPos(fire.transform.position, m_fireSpreadingRadius);
            }
            firesToSpread.Clear();

            // The loop sound plays while any fire is listed. StartFireSound creates only one
            // source.
            if (m_fires.Count == 0)
            {
                StopFireSound();
            }
            else
            {
                StartFireSound();
            }


            // Checked every step, so UnlockAchievement is called again on each step while the
            // count stays at or above the threshold.
            if (m_fires.Count >= m_neroAchievementFires)
            {
                MonoSingleton<ProgressionManager>.Instance.UnlockAchievement(m_neroAchievement);
            }
                        
            var hudMenuManager = (HudMenuManager)MonoSingleton<BaseMenuManager>.Instance;
            hudMenuManager.DisplayFireAlert(m_fires.Count > 0);
        }

        public void UnregisterFire(Fire fire)
        {
            m_fires.Remove(fire);
        }

        public void LookAtAFire()
        {
            int count = m_fires.Count;
            if (count > 0)
            {
                count = UnityEngine.Random.Range(0, count);
                foreach (var fire in m_fires)
                {
                    if (count == 0) {
                        float zoom = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetCameraConfig().m_disasterLookAtZoom;
                        MonoSingleton<CameraController>.Instance.LookAt(fire.transform.position, zoom);
                        break;
                    }
                    count--;
                }

            }
        }

        public void StartFire()
        {
            var bb = MonoSingleton<MainLoop>.Instance.FindABlockForFire(new Vector3(), 0);
            // Unity's bool conversion is false for a null or destroyed block, so no fire starts
            // when MainLoop finds none.
            if (bb)
            {
                StartFireAtBlock(bb);
            }
        }

        public void StartFireAtPos(Vector3 pos, float radius)
        {
            var bb = MonoSingleton<MainLoop>.Instance.FindABlockForFire(pos, radius);
            if (bb)
            {
                StartFireAtBlock(bb);
            }
        }

        public Fire StartFireAtBlock(BaseBlock bb)
        {
            // The fire is spawned unrotated at the block's pivot.
            var fireGO = Instantiate(m_fireVFX, bb.GetWorldPivot(), Quaternion.identity);
            if (fireGO == null)
            {
                return null;
            }
        
            Fire fire = fireGO.GetComponent<Fire>();
            if (fire == null)
            {
                return null;
            }

            fire.m_blockInFire = bb;
            // Parenting makes the fire move with its block.
            fire.transform.parent = bb.transform;

            fire.m_spreadTime = Time.time + UnityEngine.Random.Range(m_fireSpreadingTimerRange.x, m_fireSpreadingTimerRange.y);
            // The burn-out delay comes from the block's own FireBurnTime.
            fire.m_destroyTime = Time.time + bb.FireBurnTime;
        
            bb.SetInFire(fire);
            m_fires.Add(fire);
        
            // A count of 1 after the add means this is the first fire, so the advisor text appears
            // only then.
            if (m_fires.Count == 1 &&
                MonoSingleton<LevelConfig>.Instance.IsFreeBuildLevel &&
                MonoSingleton<Advisor>.HasInstance())
            {
                MonoSingleton<Advisor>.Instance.ShowChopperEventText(ChopperTarget.Type.Fire);
            }
            
            return fire;
        }

        protected override void SingletonDestroy()
        {
            StopFireSound();
        }

        private void StartFireSound()
        {
            if (m_fireSFX == null)
            {
                // The looping clip is played once and kept. Later calls do nothing while m_fireSFX
                // is set.
                m_fireSFX = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_fireLoopSound, true);
            }
        }

        private void StopFireSound()
        {
            if (m_fireSFX != null)
            {
                // Destroying the source's GameObject stops the loop, and clearing the field lets
                // the next StartFireSound create a new one.
                Destroy(m_fireSFX.gameObject);
                m_fireSFX = null;
            }
        }

        [Serializable]
        public class SavingData
        {
            public float m_nextFireTimeStamp;
            public Fire.SavingData[] m_firesArray;
        }

        public SavingData Save()
        {
            SavingData fsd = new SavingData();
            // The next fire time is stored as seconds remaining, like the per-fire times, and added
            // back to the clock in Load.
            fsd.m_nextFireTimeStamp = m_nextFireTimeStamp - Time.time;
            fsd.m_firesArray = new Fire.SavingData[m_fires.Count];

            int i = 0;
            foreach (var fire in m_fires)
            {
                var fireData = new Fire.SavingData();
                fire.Save(fireData);
                fsd.m_firesArray[i] = fireData;
                i++;
            }

            return fsd;
        }

        public void Load(SavingData fsd)
        {
            m_nextFireTimeStamp = Time.time + fsd.m_nextFireTimeStamp;

            foreach (var fireData in fsd.m_firesArray)
            {
                var bb = MonoSingleton<MainLoop>.Instance.GetBlockByID(fireData.m_blockInFireId);
                // StartFireAtBlock gives fresh random timers, and f.Load then overwrites them with
                // the saved remaining times, so this order is needed.
                var f = StartFireAtBlock(bb);
                f.Load(fireData);
            }
        }
    }
}
