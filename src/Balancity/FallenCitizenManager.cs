/*
 * Tracks the citizens knocked off the city as physics objects. It spawns them with a random or
 * given prefab and a capped velocity, keeps them in one list, and saves or rebuilds them. Each
 * physics step it may play a cry for help at a random pitch, and it shows the HUD health alert
 * while the list is non-empty. Citizens leave the list through UnregisterFallenCitizen or
 * RemoveAllFallenCitizens, and LookAtAFallenCitizen points the camera at a random one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity {

    public class FallenCitizenManager : MonoSingleton<FallenCitizenManager>
    {
        public float m_blockSpeedThresholdToSpawn = 6f;
        public float m_blockAngleThresholdToSpawn = 45f;
        public AudioClip m_helpMeSound;
        public float m_helpMeSoundInterval = 1f;
        public float m_helpMeSoundChance = 0.3f;
        public Vector2 m_helpMeSoundPitchRange;
        public GameObject[] m_citizenPrefab;
        public Vector2 m_citizenTorqueRange;
        public Achievement m_citizenSaviorAchievement;


        /// <summary>
        /// Every spawned citizen joins this list. Its count drives the HUD alert, the cry chance,
        /// the advisor message and the size of the saved array.
        /// </summary>
        private List<FallenCitizen> m_citizens = new List<FallenCitizen>();
        /// <summary>
        /// Time.time before which no new cry roll happens.
        /// </summary>
        private float m_nextHelpMeCryTime;

        public int GetCitizensCount()
        {
            return m_citizens.Count;
        }

        protected override void SingletonAwake()
        {
            m_citizens = new List<FallenCitizen>();
        }

        public void Init()
        {
        }

        /// <summary>
        /// Runs every physics step whatever the game state, so the alert and the cries continue
        /// outside play.
        /// </summary>
        private void FixedUpdate()
        {
            CheckHelpMeCry();

            var hudMenuManager = (HudMenuManager)MonoSingleton<BaseMenuManager>.Instance;
            // The alert is shown whenever any citizen is listed and is hidden otherwise.
            hudMenuManager.DisplayHealthAlert(m_citizens.Count > 0);
        }

        private void CheckHelpMeCry()
        {
            if (m_citizens.Count == 0)
            {
                return;
            }

            if (m_nextHelpMeCryTime > Time.time)
            {
                return;
            }

            // The next roll is scheduled before the chance test, so a failed roll still waits a
            // full interval.
            m_nextHelpMeCryTime = Time.time + m_helpMeSoundInterval;
            // The chance grows with the count. With 0.3 and 2 citizens the limit is 0.6. From 4
            // citizens the limit is 1.2, which no Random.value exceeds, so a cry plays every
            // interval.
            if (UnityEngine.Random.value > (m_helpMeSoundChance * m_citizens.Count))
            {
                return;
            }

            AudioSource helpMeAS = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_helpMeSound, false);
            // Each cry gets its own pitch from the range, so repeated cries sound different.
            helpMeAS.pitch = UnityEngine.Random.Range(m_helpMeSoundPitchRange.x, m_helpMeSoundPitchRange.y);
        }

        public void LookAtAFallenCitizen()
        {
            int count = m_citizens.Count;
            if (count > 0)
            {
                // The int overload of Range excludes the upper bound, giving an index from 0 to
                // count-1. The loop counts down to it: with 3 citizens and a pick of 2, it skips
                // two and looks at the third.
                count = UnityEngine.Random.Range(0, count);
                foreach (var citizen in m_citizens)
                {
                    if (count == 0) {
                        float zoom = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetCameraConfig().m_disasterLookAtZoom;
                        MonoSingleton<CameraController>.Instance.LookAt(citizen.transform.position, zoom);
                        break;
                    }
                    count--;
                }
            }
        }

        public void SpawnCitizenAtPos(
            Vector3 pos,
            Vector2 initialVelocity,
            GameObject citizenPrefab = null)
        {
            // The citizen starts tilted 60 degrees either way around z, with even odds.
            var citizen = SpawnCitizen(pos, Quaternion.AngleAxis(UnityEngine.Random.value>0.5f?60:-60,Vector3.forward), initialVelocity, citizenPrefab);

            if (citizen == null)
            {
                return;
            }
            
            // A count of 1 after the add means the list was empty before, so the advisor text
            // appears only for a first citizen.
            if (m_citizens.Count == 1 &&
                MonoSingleton<LevelConfig>.Instance.IsFreeBuildLevel &&
                MonoSingleton<Advisor>.HasInstance())
            {
                MonoSingleton<Advisor>.Instance.ShowChopperEventText(ChopperTarget.Type.FallenCitizen);
            }
        }

        private FallenCitizen SpawnCitizen(
        Vector3 citizenPos, 
        Quaternion citizenRotation, 
        Vector2 initialVelocity, 
        GameObject citizenPrefab = null)
        {
            if (citizenPrefab == null)
            {
                // When no prefab is passed, one is picked at random from the array. Riot passes
                // its own protester prefab instead.
                citizenPrefab = m_citizenPrefab[UnityEngine.Random.Range(0, m_citizenPrefab.Length)];
            }
            var citizenGO = GameObject.Instantiate(citizenPrefab, citizenPos, citizenRotation);
            if (citizenGO == null)
            {
                return null;
            }
        
            var rb = citizenGO.GetComponentInChildren<Rigidbody2D>();
            if (rb == null)
            {
                return null;
            }
        
            // The speed is capped at 10 while the direction is kept. For example, (12,16) has
            // magnitude 20 and becomes (0.6,0.8)*10 = (6,8).
            if (initialVelocity.magnitude > 10.0f)
            {
                initialVelocity.Normalize();
                initialVelocity *=10;
            }
            rb.velocity = initialVelocity;
        
            var fallenCitizen = citizenGO.GetComponentInChildren<FallenCitizen>();
            if (fallenCitizen == null)
            {
                return null;
            }
        
            // The citizen is listed only after its rigidbody and FallenCitizen component are
            // found. The earlier returns leave the list unchanged.
            m_citizens.Add(fallenCitizen);
            return fallenCitizen;
        }

        public void SpawnCitizenOnRandomPlatform()
        {
            var plat = MonoSingleton<MainLoop>.Instance.GetRandomPlatform();
            Vector2 randomPos;
            if (plat.GetRandomPositionOverPlatform(out randomPos, false))
            {
                // The citizen is dropped from 10 units above the chosen point.
                // Random.onUnitSphere*3 becomes a Vector2 by dropping z, so the start speed is at
                // most 3.
                SpawnCitizenAtPos(new Vector3(randomPos.x, randomPos.y + 10, 0), UnityEngine.Random.onUnitSphere * 3);
            }
        }

        public void RemoveAllFallenCitizens()
        {
            foreach (var citizen in m_citizens)
            {
                // Unity's == null is also true for destroyed objects, so citizens already gone are
                // skipped.
                if (citizen != null)
                {
                    GameObject.Destroy(citizen.gameObject);
                }
            }
            // The list is cleared after the loop, because a List cannot change while foreach walks
            // it.
            m_citizens.Clear();
        }

        protected override void SingletonDestroy()
        {
            RemoveAllFallenCitizens();
        }

        public void UnregisterFallenCitizen(FallenCitizen fallenCitizen)
        {
            // Remove does nothing when the citizen is not in the list.
            m_citizens.Remove(fallenCitizen);
        }

        [Serializable]
        public class SavingData
        {
            public FallenCitizen.SavingData[] m_citizensArray;
        }

        public SavingData Save()
        {
            var fsd = new SavingData();
            // The array is sized to the current count and filled in list order.
            fsd.m_citizensArray = new FallenCitizen.SavingData[m_citizens.Count];

            int i = 0;
            foreach (var c in m_citizens)
            {
                var citizenData = new FallenCitizen.SavingData();
                c.Save(citizenData);
                fsd.m_citizensArray[i] = citizenData;
                i++;
            }

            return fsd;
        }

        public void Load(SavingData fsd)
        {
            foreach (var citizenData in fsd.m_citizensArray)
            {
                // Position and velocity are rebuilt with z = 0. The Vector3 velocity becomes a
                // Vector2 (x, y) when passed on.
                Vector3 pos = new Vector3(citizenData.m_posX, citizenData.m_posY);
                Quaternion rot = Quaternion.Euler(0, 0, citizenData.m_rotZ);
                Vector3 vel = new Vector3(citizenData.m_velX, citizenData.m_velY);

                // SpawnCitizen lists the restored citizen and picks a random prefab, since none is
                // passed. The saved state is then applied with c.Load.
                var c = SpawnCitizen(pos, rot, vel);
                c.Load(citizenData);
            }
        }
    }
 
}
