/*
 * Schedules riots on random platforms and drives every active riot each physics step, keeping the
 * riot sound and HUD alert in step with how many there are. The delay between riots is a random
 * range divided by the product of the frequency factors of the current approval level and the
 * level config. A next-riot time of 0 marks riots as switched off. A new riot needs the Playing
 * state, enough population, a passed timer and riots enabled for the level. Riots join the list
 * when spawned and leave it through UnregisterRiot, and Save/Load keep the timer as seconds
 * remaining.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity {
    public class RiotManager : MonoSingleton<RiotManager> {

        [SerializeField]
        private AudioClip m_riotLoopSound;

        [Tooltip("Range of time to create a new riot, will be modified by riot frequency factors")]
        [SerializeField]
        private Vector2 m_riotTimerRange;

        [SerializeField]
        private GameObject m_protesterPrefab;

        [SerializeField]
        private GameObject m_protesterFallenPrefab;

        [SerializeField]
        private int m_minPopulationForRiots = 100;

        public Achievement m_repressorAchievement;

        /// <summary>
        /// Time.time at which the next riot may spawn. The value 0 means none is scheduled.
        /// </summary>
        private float m_nextRiotTimeStamp;
        private List<Riot> m_riots;
        private AudioSource m_riotSFX;

        private int m_spawnedRiotsCount;
        /// <summary>
        /// Cached in Start. CalculateNextRiotTime() reads it, so Init must not run before Start.
        /// </summary>
        private ApprovalRatingManager m_appRatingManager;

        public int GetProtesterCount()
        {
            return m_riots.Count;
        }

        protected override void SingletonAwake()
        {
            m_riots = new List<Riot>();
        }

        private void Start()
        {
            m_appRatingManager = MonoSingleton<ApprovalRatingManager>.Instance;
        }

        private void CalculateNextRiotTime()
        {
            CalculateNextRiotTime(m_appRatingManager.GetLevel());
        }

        private void CalculateNextRiotTime(ApprovalRatingManager.ApprovalLevel approvalLevel)
        {
            float now = Time.time;
            // For example, an approval factor of 2 and a level factor of 1.5 give 3. A range of
            // (30,60) then becomes 10 to 20 seconds from now.
            float riotsFactor = approvalLevel.m_riotsFrequencyFactor * MonoSingleton<LevelConfig>.Instance.m_riotsFrequencyFactor;
            // The approval level can in theory set a 0 riot frequency, this disables the riots.
            // However the level continues while this state.
            if (riotsFactor == 0)
            {
                // The sentinel 0 is tested by CheckNewRiot and kept as 0 by Save and Load.
                m_nextRiotTimeStamp = 0; 
                return;
            }
            float frequency = 1f / riotsFactor;
            m_nextRiotTimeStamp = now + UnityEngine.Random.Range(m_riotTimerRange.x, m_riotTimerRange.y) * frequency;
        }

        public void Init()
        {
            CalculateNextRiotTime();
        }

        private void FixedUpdate()
        {
            CheckNewRiot();
            foreach (var r in m_riots)
            {
                // Each riot checks its own fire timer.
                r.UpdateRiot();
            }

            if (m_riots.Count == 0)
            {
                StopRiotSound();
            }
            else
            {
                StartRiotSound();
            }

            var hudMenuManager = (HudMenuManager)MonoSingleton<BaseMenuManager>.Instance;
            hudMenuManager.DisplayRiotAlert(m_riots.Count > 0);
        }

        public void LookAtARiot()
        {
            int count = m_riots.Count;
            if (count > 0)
            {
                count = UnityEngine.Random.Range(0, count);
                foreach (var riot in m_riots)
                {
                    if (count == 0) {
                        float zoom = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetCameraConfig().m_disasterLookAtZoom;
                        MonoSingleton<CameraController>.Instance.LookAt(riot.transform.position, zoom);
                        break;
                    }
                    count--;
                }
                
            }
        }

        private void CheckNewRiot()
        {
            // None of these early returns reschedules. Once the timer has passed, a riot spawns on
            // the first step where every other condition holds.
            if (MonoSingleton<MainLoop>.Instance.State != MainLoop.MainLoopState.Playing)
            {
                return;
            }

            if (m_nextRiotTimeStamp == 0)
            {
                return;
            }
            if (MonoSingleton<ResidentialManager>.Instance.TotalPopulationReal < m_minPopulationForRiots)
            {
                return;
            }

            if (m_nextRiotTimeStamp > Time.time)
            {
                return;
            }

            if (!MonoSingleton<LevelConfig>.Instance.m_riotsEnabled)
            {
                return;
            }

            SpawnNewRiot();
        }

        public void SpawnNewRiot()
        {
            Platform plat = MonoSingleton<MainLoop>.Instance.GetRandomPlatform();
            if (plat == null)
            {
                return;
            }

            Vector2 randPos;
            // Returns without rescheduling, so the spawn is tried again on the next step.
            if(!plat.GetRandomPositionOverPlatform(out randPos, true))
            {
                return;
            }

            ++m_spawnedRiotsCount;
            // The next delay uses the approval level current at spawn time.
            CalculateNextRiotTime();
            SpawnRiotAtPlatform(plat, randPos);

            // A count of 1 after the spawn means this is the first active riot, so the advisor
            // text appears only then.
            if (m_riots.Count == 1 &&
                MonoSingleton<LevelConfig>.Instance.IsFreeBuildLevel &&
                MonoSingleton<Advisor>.HasInstance())
            {
                MonoSingleton<Advisor>.Instance.ShowChopperEventText(ChopperTarget.Type.Riot);
            }
        }

        private Riot SpawnRiotAtPlatform(Platform plat, Vector3 pos)
        {
            // The riot takes the platform's rotation so it stands along the platform.
            var riotGO = Instantiate(m_protesterPrefab, pos, plat.transform.rotation);
            if (riotGO == null)
            {
                return null;
            }

            var r = riotGO.GetComponent<Riot>();
            if (r == null)
            {
                return null;
            }

            // Parenting makes the riot move with its platform.
            riotGO.transform.parent = plat.transform;
        
            m_riots.Add(r);
            return r;
        }

        public void StopAllRiots()
        {
            foreach (var riot in m_riots)
            {
                if (riot != null)
                {
                    // Each destroyed riot's OnDestroy spawns a fallen protester when the citizen
                    // manager exists, and calls UnregisterRiot. Remove then finds nothing in the
                    // cleared list.
                    GameObject.Destroy(riot.gameObject);
                }
            }
            m_riots.Clear();
        }

        public void UnregisterRiot(Riot riot)
        {
            m_riots.Remove(riot);
        }

        public void OnApprovalStateChanged(ApprovalRatingManager.ApprovalLevel oldLevel, ApprovalRatingManager.ApprovalLevel newLevel)
        {
            // 0 is disabled on riot frequency, in this cases we need to re-initiliaze the timer
            if (oldLevel == null || oldLevel.m_riotsFrequencyFactor == 0 || newLevel.m_riotsFrequencyFactor == 0)
            {
                CalculateNextRiotTime(newLevel);
            }
        }

        protected override void SingletonDestroy()
        {
            StopAllRiots();
            StopRiotSound();
        }

        private void StartRiotSound()
        {
            if (m_riotSFX == null)
            {
                m_riotSFX = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_riotLoopSound, true);
            }
        }

        private void StopRiotSound()
        {
            if (m_riotSFX != null)
            {
                Destroy(m_riotSFX.gameObject);
                m_riotSFX = null;
            }
        }

        [Serializable]
        public class SavingData
        {
            public float m_nextRiotTimeStamp;
            public Riot.SavingData[] m_protestersArray;
        }

        public SavingData Save()
        {
            var fsd = new SavingData();
            // Stored as seconds remaining and added back to the clock in Load; 0 (no riot
            // scheduled) stays 0.
            fsd.m_nextRiotTimeStamp = m_nextRiotTimeStamp != 0 ? m_nextRiotTimeStamp - Time.time : 0;
            fsd.m_protestersArray = new Riot.SavingData[m_riots.Count];

            int i = 0;
            foreach (var r in m_riots)
            {
                var riotData = new Riot.SavingData();
                r.Save(riotData);
                fsd.m_protestersArray[i] = riotData;
                i++;
            }
            return fsd;
        }

        public void Load(SavingData fsd)
        {
            // The sentinel is kept: a saved 0 stays 0, and any other value becomes an absolute
            // time again.
            m_nextRiotTimeStamp = fsd.m_nextRiotTimeStamp != 0 ? Time.time + fsd.m_nextRiotTimeStamp : 0;
            foreach (var riotData in fsd.m_protestersArray)
            {
                Vector3 pos = new Vector3(riotData.m_posX, riotData.m_posY);
                // The riot is re-parented to the platform found under its saved position, then its
                // fire timer is restored.
                Platform plat = MonoSingleton<MainLoop>.Instance.GetPlatformUnderPos(pos);

                var riot = SpawnRiotAtPlatform(plat, pos);
                riot.Load(riotData);
            }
        }
    }
}
