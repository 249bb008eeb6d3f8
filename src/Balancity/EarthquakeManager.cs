/*
 * Schedules and runs earthquakes from FixedUpdate. Init sets a random countdown. When it expires
 * while the game is playing, the real residential population is at least
 * m_minPopulationForEarthquakes and the level enables earthquakes, StartEarthquake rolls a
 * duration and intensity and sets a warm-up end, an end time and a midpoint at which fires and
 * angry citizens appear. UpdateActiveEarthquake waits out the warm-up, shakes the camera and
 * pushes platforms once a second in alternating directions, fades both after the midpoint, and
 * clears the active flag at the end. Save and Load carry this state across a reload as offsets
 * from Time.time.
 */
using UnityEngine;

namespace Balancity
{
    public class EarthquakeManager : MonoSingleton<EarthquakeManager>
    {
		public AudioClip m_sirenSound;


        /// <summary>
        /// Minimum (x) and maximum (y) seconds between earthquakes, before division by the level's
        /// frequency factor.
        /// </summary>
        public Vector2 m_earthquakeWaitTime;
        public float m_earthquakeWarmTime = 10.0f;
        /// <summary>
        /// Like the wait time, the intensity and duration ranges run from x to y and are multiplied
        /// by LevelConfig factors when a quake starts.
        /// </summary>
        public Vector2 m_earthquakeIntensity;
		public Vector2 m_earthquakeDuration;

        public int m_minPopulationForEarthquakes = 100;

        public float m_torqueOnPlatformIntensityFactor = 1.0f;
        
        private float m_nextEarthquakeTimeStamp = 0.0f;

        private bool m_activeEarthquake = false;
        /// <summary>
        /// Time the warm-up ends. The value 0 is a sentinel meaning the warm-up is over and the
        /// start has been handled.
        /// </summary>
        private float m_activeStartTime = 0.0f;
        private float m_activeEndTime = 0.0f;
        private float m_activeIntensity = 0.0f;

        /// <summary>
        /// Midpoint of the shaking; once reached, all fires and citizens spawn and the intensity
        /// begins to fade.
        /// </summary>
        private float m_activeFiresTime = 0.0f;
        private int m_activeFiresToSpawn = 0;
        private int m_activeCitizensToSpawn = 0;
        private float m_activeShakeTime = 0.0f;

        private bool m_showAdvisorText = true;
        /// <summary>
        /// Flips after every push, so platforms are pushed one way and then the other.
        /// </summary>
        private float m_activeTorqueSign = 1.0f;

		/// <summary>
		/// The siren source is kept so it can be destroyed along with the manager.
		/// </summary>
		private AudioSource m_alarmSFX = null;

        #region UTILS

        protected override void SingletonAwake()
        {

        }

        public bool IsEarthquakeActive()
        {
            return (m_activeEarthquake);
        }
        #endregion

        #region INIT
        private void CalculateNextEarthquakeTime()
        {
            // Example: a range of 60–120 s with frequency factor 2 gives a wait of 30–60 s from
            // now.
            m_nextEarthquakeTimeStamp = Time.time + Random.Range(m_earthquakeWaitTime.x, m_earthquakeWaitTime.y) / MonoSingleton<LevelConfig>.Instance.m_earthquakesFrequencyFactor;
        }


        public void Init()
        {
            CalculateNextEarthquakeTime();
        }
        #endregion

        #region MAIN

        private void FixedUpdate()
        {
            // CheckNewEarthquake does not look at m_activeEarthquake, so a countdown that expires
            // mid-quake starts a new quake that overwrites the active timings.
            CheckNewEarthquake();

            if (m_activeEarthquake)
            {
                UpdateActiveEarthquake();
            }

        }

        // called from fixed update
        private void UpdateActiveEarthquake()
        {
            // During the warm-up the early return below skips everything, including the shake, so
            // the quake is only felt once m_activeStartTime passes.
            float t = Time.time;

            // check start or end
            if (m_activeStartTime != 0.0f)
            {
                // after warm period
                if (t < m_activeStartTime)
                    return;

                // Resetting to the sentinel makes this block run once, so the advisor's start text
                // shows a single time.
                m_activeStartTime = 0.0f;

                if(m_showAdvisorText && MonoSingleton<Advisor>.HasInstance())
                {
                    if (MonoSingleton<LevelConfig>.Instance.IsFreeBuildLevel)
                        MonoSingleton<Advisor>.Instance.ShowEarthquakeText(true);
                }
            }

            // Only the flag is reset here; the other timings stay until the next StartEarthquake
            // overwrites them.
            if (t >= m_activeEndTime)
            {
                m_activeEarthquake = false;
                return;
            }

            // and shake
            float intensityScale = 1.0f;

            // first create fires and spawn citizens
            if (t >= m_activeFiresTime)
            {
                // All pending fires and citizens spawn on the first tick at or after the midpoint.
                // The counters then reach zero, so later ticks skip this block.
                if (m_activeFiresToSpawn != 0)
                {
                    while (m_activeFiresToSpawn > 0)
                    {
                        MonoSingleton<FireMgr>.Instance.StartFire();
                        m_activeFiresToSpawn--;
                    }

                    // Only play alarm SFX if we are going to spawn fires
                    StartAlarmSound();
                }

                if (m_activeCitizensToSpawn != 0)
                {
                    while (m_activeCitizensToSpawn > 0)
                    {
                        // spawn citizen angry:
                        BaseBlock residential = MonoSingleton<MainLoop>.Instance.GetRandomBlock(BlockType.Residential);
                        // With no residential block nothing spawns, but the counter still drops,
                        // so the loop ends.
                        if(residential != null)
                        {
                            MonoSingleton<FallenCitizenManager>.Instance.SpawnCitizenAtPos(residential.transform.position, residential.GetVelocity(), null);
                        }
                        m_activeCitizensToSpawn--;
                    }
                }

                // calc scale:
                intensityScale = (m_activeEndTime - t) / (m_activeEndTime - m_activeFiresTime);

            }

            // start shake

            if (t >= m_activeShakeTime)
            {
                // Shakes happen at most once per second. StartEarthquake sets m_activeShakeTime to
                // its start time, so the first shake lands on the first tick after the warm-up.
                m_activeShakeTime = t + 1.0f;

                // After the midpoint, intensityScale falls linearly to 0 at the end: with fires at
                // 115 and end at 120, t = 117.5 gives (120 − 117.5) / (120 − 115) = 0.5. Before
                // the midpoint it stays 1.
                MonoSingleton<CameraController>.Instance.EarthquakeShake(m_activeIntensity * intensityScale);
                // The platform force uses the same faded intensity, multiplied by
                // m_torqueOnPlatformIntensityFactor and signed by the alternating
                // m_activeTorqueSign.
                MonoSingleton<MainLoop>.Instance.ApplyForceToPlatforms(m_activeIntensity * intensityScale * m_torqueOnPlatformIntensityFactor * m_activeTorqueSign);
                m_activeTorqueSign = -m_activeTorqueSign;
            }
        }

        private void CheckNewEarthquake()
        {
			// The countdown can expire while any of these gates is closed; the quake then starts
			// on the first tick at which all of them pass.
			if (MonoSingleton<MainLoop>.Instance.State != MainLoop.MainLoopState.Playing)
            {
                return;
            }

            float resPopulation = MonoSingleton<ResidentialManager>.Instance.TotalPopulationReal;
            if (resPopulation < m_minPopulationForEarthquakes)
                return;

            if (m_nextEarthquakeTimeStamp > Time.time)
                return;

            if (!MonoSingleton<LevelConfig>.Instance.m_earthquakesEnabled)
                return;


            // create new earthquake
            StartEarthquake(true,1.0f);
        }

        public void StartEarthquake(bool showAdvisorText, float warmTimeFactor = 1.0f)
        {
            m_showAdvisorText = showAdvisorText;
            float t = Time.time;
            float dur = Random.Range(m_earthquakeDuration.x, m_earthquakeDuration.y) * MonoSingleton<LevelConfig>.Instance.m_earthquakesDurationFactor;
            m_activeEarthquake = true;
            // warmTimeFactor scales only the warm-up; duration and intensity ignore it.
            float warmTime = m_earthquakeWarmTime * warmTimeFactor;
            // Example at t = 100 with a 10 s warm-up and a 10 s duration: start 110, end 120,
            // fires at 115.
            m_activeStartTime = t + warmTime;
            m_activeEndTime = t + warmTime + dur;
            m_activeFiresTime = t + warmTime + dur * 0.5f;
            m_activeIntensity = Random.Range(m_earthquakeIntensity.x, m_earthquakeIntensity.y) * MonoSingleton<LevelConfig>.Instance.m_earthquakesIntensityFactor;

            // Fire and citizen counts are half the duration, truncated: a 7.9 s quake gives 3
            // fires and 3 citizens.
            m_activeFiresToSpawn = (int)(dur * 0.5f);
            m_activeCitizensToSpawn = (int)(dur * 0.5f);

            m_activeShakeTime = t;

            // Advisor text shows only on free-build levels and only when an Advisor exists. It is
            // called with false here and with true when the warm-up ends.
            if (m_showAdvisorText && MonoSingleton<Advisor>.HasInstance())
            {
                if (MonoSingleton<LevelConfig>.Instance.IsFreeBuildLevel)
                    MonoSingleton<Advisor>.Instance.ShowEarthquakeText(false);
            }

            // The next countdown begins at this start, not at the quake's end.
            CalculateNextEarthquakeTime();
        }

        #endregion

        protected override void SingletonDestroy()
        {
			StopAlarmSound();
        }

		private void StartAlarmSound()
		{
			// Starts the siren only when no source is held, so repeated calls don't stack sirens.
			if(m_alarmSFX == null)
			{
				m_alarmSFX = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_sirenSound, false);
			}
		}

		private void StopAlarmSound()
		{
			if(m_alarmSFX != null)
			{
				// Destroys the whole GameObject that carries the source returned by AudioManager.
				Destroy(m_alarmSFX.gameObject);
				m_alarmSFX = null;
			}
		}

		#region SAVE_LOAD
		/// <summary>
		/// Every time is saved as an offset from now, because Time.time restarts after loading; a
		/// start time of 0 (the quake past its warm-up) stays 0.
		/// </summary>
		public SavingData Save()
        {
            SavingData fsd = new SavingData();
            fsd.m_nextEarthquakeTimeStamp = m_nextEarthquakeTimeStamp - Time.time;
            fsd.m_activeEarthquake = m_activeEarthquake;
            fsd.m_activeStartTime = m_activeStartTime != 0.0f ? m_activeStartTime - Time.time : 0.0f;
            fsd.m_activeEndTime = m_activeEndTime - Time.time;
            fsd.m_activeIntensity = m_activeIntensity;
            fsd.m_activeFiresTime = m_activeFiresTime - Time.time;
            fsd.m_activeFiresToSpawn = m_activeFiresToSpawn;
            fsd.m_activeCitizensToSpawn = m_activeCitizensToSpawn;
            fsd.m_activeShakeTime = m_activeShakeTime - Time.time;
            fsd.m_activeTorqueSign = m_activeTorqueSign;
            return (fsd);
        }

        public void Load(SavingData fsd)
        {
            // -1 is the SavingData default, so data that never held a timestamp gets a fresh
            // random schedule.
            if (fsd.m_nextEarthquakeTimeStamp == -1.0f)
                CalculateNextEarthquakeTime();
            else
                m_nextEarthquakeTimeStamp = Time.time + fsd.m_nextEarthquakeTimeStamp;

            m_activeEarthquake = fsd.m_activeEarthquake;
            // Example: a saved start of 4 loaded at Time.time 2 gives 6, leaving four seconds of
            // warm-up as before.
            m_activeStartTime = fsd.m_activeStartTime != 0.0f ? Time.time + fsd.m_activeStartTime : 0.0f;
            m_activeEndTime = Time.time + fsd.m_activeEndTime;
            m_activeIntensity = fsd.m_activeIntensity;
            m_activeFiresTime = Time.time + fsd.m_activeFiresTime;
            m_activeFiresToSpawn = fsd.m_activeFiresToSpawn;
            m_activeCitizensToSpawn = fsd.m_activeCitizensToSpawn;
            m_activeShakeTime = Time.time + fsd.m_activeShakeTime;
            m_activeTorqueSign = fsd.m_activeTorqueSign;
        }


		#endregion

        #region GM_COMMANDS
        /// <summary>
        /// Debug entry point that starts a quake with the normal warm-up but without advisor text.
        /// </summary>
        public void GM_StartEarthquake()
        {
            StartEarthquake(false);
        }
        #endregion
        #region SAVE

        [System.Serializable]
        public class SavingData
        {
            public float m_nextEarthquakeTimeStamp = -1.0f;

            public bool m_activeEarthquake = false;

            public float m_activeStartTime = 0.0f;
            public float m_activeEndTime = 0.0f;
            public float m_activeIntensity = 0.0f;

            public float m_activeFiresTime = 0.0f;
            public int m_activeFiresToSpawn = 0;
            public int m_activeCitizensToSpawn = 0;
            public float m_activeShakeTime = 0.0f;
            public float m_activeTorqueSign = 1.0f;


        }
        #endregion

    }
}
