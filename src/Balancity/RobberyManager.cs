/*
 * Spawns and tracks robberies on platforms from FixedUpdate. Init sets a random countdown. When it
 * expires while the game is playing, the population is high enough and the level enables
 * robberies, SpawnNewRobbery picks a platform spot for a criminal and a nearby spot for a citizen.
 * It then instantiates both, parenting the citizen under the criminal and the criminal under the
 * platform, and adds the criminal's Robbery to m_robberies. While that list is not empty,
 * FixedUpdate raises the HUD crime alert and now and then plays a help cry. Save and Load rebuild
 * robberies from their stored positions.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Balancity
{
    public class RobberyManager : MonoSingleton<RobberyManager>
    {
		public AudioClip m_helpMeSound;

        [Tooltip("Range of time to create a new robbery")]
		public Vector2 m_robberyTimerRange;
        public float m_helpMeSoundInterval = 1.0f;
        public float m_helpMeSoundChance = 0.3f;
        public Vector2 m_helpMeSoundPitchRange;

        public int m_minPopulationForRobbery = 100;

        public GameObject m_criminalPrefab;
        public GameObject[] m_citizenPrefab;
        public float m_maxCriminalToCitizenDistance = 1.5f;

        private float m_nextRobberyTimeStamp = 0.0f;
        /// <summary>
        /// Active robberies. The list is created in SingletonAwake, so every member that uses it
        /// needs that to have run first.
        /// </summary>
        private List<Robbery> m_robberies;

        /// <summary>
        /// Earliest time at which the next help cry may be rolled.
        /// </summary>
        private float m_nextHelpMeCryTime;

        /// <summary>
        /// Incremented after each spawn that passes the placement checks.
        /// </summary>
        private int m_spawnedRobberiesCount = 0;

        #region UTILS
        public int GetRobberiesCount()
        {
            return (m_robberies.Count);
        }
        #endregion

        #region INIT

        protected override void SingletonAwake()
        {
            m_robberies = new List<Robbery>();
        }

        private void CalculateNextRobberyTime()
        {
            // Example: a range of 30–60 s with frequency factor 1.5 waits 20–40 s.
            m_nextRobberyTimeStamp = Time.time + Random.Range(m_robberyTimerRange.x, m_robberyTimerRange.y) / MonoSingleton<LevelConfig>.Instance.m_robberiesFrequencyFactor;
        }


        public void Init()
        {
            CalculateNextRobberyTime();
        }
        #endregion

        #region MAIN
        private void FixedUpdate()
        {
            CheckNewRobbery();
            CheckHelpMeCry();

            // The menu manager singleton must be a HudMenuManager here, or the cast throws.
            HudMenuManager hudMenuManager = (HudMenuManager)MonoSingleton<BaseMenuManager>.Instance;
            hudMenuManager.DisplayCrimeAlert(m_robberies.Count > 0);
        }
        #endregion

        #region SOUND

        private void CheckHelpMeCry()
        {
            if (m_robberies.Count == 0)
                return;
            if (m_nextHelpMeCryTime > Time.time)
                return;
            // The interval is reset before the chance roll, so a failed roll still waits a full
            // interval.
            m_nextHelpMeCryTime = Time.time + m_helpMeSoundInterval;

            // A cry plays when Random.value * count <= m_helpMeSoundChance: with a chance of 0.3,
            // that is 30% for one robbery and 15% for two.
            if (Random.value * m_robberies.Count > m_helpMeSoundChance)
                return;

            AudioSource s = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_helpMeSound, false);
            s.pitch = Random.Range(m_helpMeSoundPitchRange.x, m_helpMeSoundPitchRange.y);
        }

        #endregion

        #region ZOOM
        public void LookAtARobbery()
        {
            int rCount = m_robberies.Count;

            if(rCount > 0)
            {
                // Random.Range with int arguments excludes the maximum, so the index runs from 0
                // to count − 1; the loop counts it down to reach that element.
                rCount = Random.Range(0, rCount);

                foreach(Robbery robbery in m_robberies)
                {
                    if(rCount == 0)
                    {
                        // Zoom comes from the global camera config, and LookAt is given a speed of
                        // 0.
                        float z = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetCameraConfig().m_disasterLookAtZoom;
                        MonoSingleton<CameraController>.Instance.LookAt(robbery.transform.position, z, 0.0f);
                        return;
                    }

                    rCount--;
                }
            }

        }
        #endregion

        #region ROBBERY
        public void UnregisterRobbery(Robbery robbery)
        {
            // Removes the first matching entry; a robbery that is not in the list leaves it
            // unchanged.
            m_robberies.Remove(robbery);
        }

        private void CheckNewRobbery()
        {
			if (MonoSingleton<MainLoop>.Instance.State != MainLoop.MainLoopState.Playing)
            {
                return;
            }

            // A timestamp of 0, the initial value before Init or Load sets it, blocks spawning.
            if (m_nextRobberyTimeStamp == 0.0f)
                return;

            float resPopulation = MonoSingleton<ResidentialManager>.Instance.TotalPopulationReal;
            if (resPopulation < m_minPopulationForRobbery)
                return;

            if (m_nextRobberyTimeStamp > Time.time)
                return;

            if (!MonoSingleton<LevelConfig>.Instance.m_robberiesEnabled)
                return;

            // The countdown is not reset here: if placement fails, SpawnNewRobbery returns early
            // and the next tick tries again.
            SpawnNewRobbery();


        }

        public void SpawnNewRobbery()
        {
            Platform plat = MonoSingleton<MainLoop>.Instance.GetRandomPlatform();
            if (plat == null)
                return;

            Vector2 pos;
            // The criminal stands at pos; the citizen's spot is derived from it below.
            if (!plat.GetRandomPositionOverPlatform(out pos, true))
            {
                return;
            }

            // select the closest spot to create the criminal
            float dist = m_maxCriminalToCitizenDistance * 0.5f;
            // Aims diagonally at half the maximum distance: with m_maxCriminalToCitizenDistance
            // 1.5 the offset is (0.75, 0.75), about 1.06 units away.
            Vector2 desiredPos = pos + new Vector2(dist, dist);
            Vector2 toPos;
            // The citizen's spot comes from GetExactPositionOverPlatform given desiredPos; the
            // check below rejects any result beyond the maximum distance.
            if (!plat.GetExactPositionOverPlatform(out toPos, desiredPos))
                return;

            // check maxi distance that can be spawned.
            Vector2 dir = toPos - pos;
            float sqrMag = dir.sqrMagnitude;
            // Comparing squared lengths avoids a square root: with a maximum of 1.5, the limit is
            // 2.25.
            float sqrMaxDist = m_maxCriminalToCitizenDistance * m_maxCriminalToCitizenDistance;
            if (sqrMag > sqrMaxDist)
                return;


            // Rescheduling only after every check passes means a failed placement retries on the
            // next FixedUpdate instead of waiting a full interval.
            CalculateNextRobberyTime();
            SpawnRobberyAtPlatform(plat, new Vector3(pos.x, pos.y), new Vector3(toPos.x, toPos.y));
            m_spawnedRobberiesCount++;

            // if this is the first robbery of the level, show advisor text.
            if (m_robberies.Count == 1)
            {                
                // Reached when the list holds exactly one robbery after this spawn; the text shows
                // only on free-build levels with an Advisor present.
                if (MonoSingleton<LevelConfig>.Instance.IsFreeBuildLevel && MonoSingleton<Advisor>.HasInstance())
                {
                    MonoSingleton<Advisor>.Instance.ShowChopperEventText(ChopperTarget.Type.Robbery);
                }
            }                

        }

        private Robbery SpawnRobberyAtPlatform(Platform plat, Vector3 criminalPos, Vector3 citizenPos)
        {
            GameObject criminal = Instantiate(m_criminalPrefab, criminalPos, plat.transform.rotation);
            if (criminal == null)
                return null;

            // Parenting to the platform makes the criminal, and the citizen under it, move and
            // rotate with the platform.
            criminal.transform.parent = plat.transform;

            GameObject citizen = Instantiate(m_citizenPrefab[Random.Range(0, m_citizenPrefab.Length)], citizenPos, plat.transform.rotation);
            if (citizen == null)
                return null;

            citizen.transform.parent = criminal.transform;

            // The Robbery component sits on the criminal prefab; the citizen is linked to it
            // through m_citizen.
            Robbery newRobbery = criminal.GetComponent<Robbery>();
            newRobbery.m_citizen = citizen;
            m_robberies.Add(newRobbery);
            return (newRobbery);
        }

        public void StopAllRobberies()
        {
            // Entries already destroyed compare equal to null under Unity's == operator and are
            // skipped.
            foreach (Robbery r in m_robberies)
            {
                if (r != null)
                {
                    Destroy(r.gameObject);
                }
            }
            m_robberies.Clear();
        }

        protected override void SingletonDestroy()
        {
            // Destroying the manager also destroys every robbery it tracks.
            StopAllRobberies();
        }

        public SavingData Save()
        {
            SavingData fsd = new SavingData();

            // The timestamp is saved as an offset from now because Time.time is not carried over;
            // Load adds it back.
            fsd.m_nextRobberyTimeStamp = m_nextRobberyTimeStamp - Time.time;
            fsd.m_spawnedRobberiesCount = m_spawnedRobberiesCount;
            fsd.m_robberiesArray = new Robbery.SavingData[m_robberies.Count];
            int i = 0;
            foreach (Robbery r in m_robberies)
            {
                Robbery.SavingData rsd = new Robbery.SavingData();
                // Each robbery fills its own record, and the array keeps the list's order.
                r.Save(rsd);
                fsd.m_robberiesArray[i] = rsd;
                i++;
            }

            return (fsd);
        }

        public void Load(SavingData fsd)
        {
            m_nextRobberyTimeStamp = Time.time + fsd.m_nextRobberyTimeStamp;
            m_spawnedRobberiesCount = fsd.m_spawnedRobberiesCount;
            // Robberies are rebuilt through SpawnRobberyAtPlatform, so they re-enter m_robberies.
            // A saved robbery with no platform under the criminal's position is dropped.
            foreach (Robbery.SavingData sd in fsd.m_robberiesArray)
            {
                Vector3 criminalPos = new Vector3(sd.m_criminalPosX, sd.m_criminalPosY);
                Vector3 citizenPos = new Vector3(sd.m_citizenPosX, sd.m_citizenPosY);

                Platform plat = MonoSingleton<MainLoop>.Instance.GetPlatformUnderPos(criminalPos);
                if (plat == null)
                    continue;

                Robbery robbery = SpawnRobberyAtPlatform(plat, criminalPos, citizenPos);
                if (robbery == null)
                    continue;

                // Restores the robbery's own saved state after its objects have been recreated.
                robbery.Load(sd);
            }
        }

        #endregion

        #region GM_COMMANDS
        /// <summary>
        /// Debug entry point that runs the same placement checks and, on success, also reschedules
        /// the countdown.
        /// </summary>
        public void GM_SpawnRobbery()
        {
            SpawnNewRobbery();
        }
        #endregion
        #region SAVE_LOAD


        [System.Serializable]
        public class SavingData
        {
            public int m_spawnedRobberiesCount;
            public float m_nextRobberyTimeStamp;
            public Robbery.SavingData[] m_robberiesArray;


        }


        #endregion
    }
}
