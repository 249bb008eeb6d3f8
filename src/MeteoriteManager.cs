/*
 * Schedules and drives meteorites. Each FixedUpdate it spawns one when the scheduled time has
 * passed, shows an advisor warning shortly before, schedules a spawn once conditions allow, and
 * updates or removes MeteoriteControllers. A spawn needs population above a threshold, meteorites
 * enabled, and a non-zero frequency factor. A timestamp of 0 means nothing is scheduled.
 * Meteorites start above the higher of the camera limit and the tallest block, and aim near the
 * platforms' centre at their lowest point.
 */
using System.Collections.Generic;
using UnityEngine;
using Balancity;

public class MeteoriteManager : MonoSingleton<MeteoriteManager>
{
    [System.Serializable]
    public class SavingData
    {
        public float                            m_nextMeteoriteTimeStamp;
        public MeteoriteController.SavingData[] m_activeMeteorites;

        internal bool m_showAdvisor;
    }

    [SerializeField]
    Meteorite               m_meteoritePrefab = null;
    [SerializeField]
    ParticleSystemEffect    m_impactEffect = null;
    [SerializeField]
    AudioClip               m_impactAudio = null;
    [SerializeField]
    float                   m_baseMeteoriteSpeed;
    /// <summary>
    /// Minimum and maximum wait in seconds, divided by the level's frequency factor. A range of
    /// (30, 60) with a factor of 2 gives 15 to 30 seconds.
    /// </summary>
    [SerializeField]
    Vector2                 m_meteoriteWaitingRange;
    [SerializeField]
    float                   m_spawnOffset;
    [SerializeField]
    float                   m_spawnHeight;
    [SerializeField]
    float                   m_destinationOffset;
    [SerializeField]
    float                   m_destinationHeight;
	
    [SerializeField]
    int                     m_minPopulationForMeteorite = 100;
    [SerializeField]
    float                   m_timeBeforeShowAdvisor = 15.0f;

    List<MeteoriteController>   m_activeMeteorites = new List<MeteoriteController>();

    float                   m_nextMeteoriteTimeStamp = 0.0f;
    /// <summary>
    /// Set whenever a spawn is scheduled and cleared once the advisor runs, so the warning fires
    /// once per spawn.
    /// </summary>
    bool                    m_showAdvisor = false;

    void FixedUpdate()
    {
        // SpawnMeteorite schedules the next spawn itself, so the check at 696 only covers a
        // schedule cleared while conditions failed.
        if(IsMeteoriteReady())
            SpawnMeteorite();

        if(IsReadyToShowAdvisor())
            ShowMeteoriteAdvisor();

        if (m_nextMeteoriteTimeStamp == 0.0f && CanCreateMeteorite())
            EstimateNextMeteoriteTimeStamp(ApprovalRatingManager.Instance.GetLevel());

        // Walks backwards so RemoveAt does not skip the next entry. A finished controller is
        // cleaned up and dropped on the tick after it finishes.
        for (int i = m_activeMeteorites.Count - 1; i >= 0; i--)
        {
            if(!m_activeMeteorites[i].IsFinished)
                m_activeMeteorites[i].UpdateMeteorite(Time.deltaTime);
            else
            {
                m_activeMeteorites[i].CleanController();
                m_activeMeteorites.RemoveAt(i);
            }
        }
    }

    void ShowMeteoriteAdvisor()
    {
        if(Advisor.HasInstance() && LevelConfig.Instance.IsFreeBuildLevel)
            Advisor.Instance.ShowMeteoriteText();

        // Cleared even when no advisor is shown, for example outside a free-build level, so the
        // check does not repeat every tick.
        m_showAdvisor = false;
    }

    public void Init()
    {
        // With overrideTime false, a non-zero timestamp already set, for example by Load, is kept.
        EstimateNextMeteoriteTimeStamp(ApprovalRatingManager.Instance.GetLevel(), false);
    }
    
    public void SpawnMeteorite()
    {
        float maxHeight = EstimateMaxHeight();
        float xCenteredPosition = MainLoop.Instance.GetPlatformsCenteredXPosition();
        float lowestYPosition = MainLoop.Instance.GetPlatformLowestYPosition();

        // The spawn x is random within m_spawnOffset of the platforms' centre. The height clears
        // both the camera limit and the tallest block.
        Vector3 spawnPosition = new Vector3(Random.Range(xCenteredPosition - m_spawnOffset, xCenteredPosition + m_spawnOffset), m_spawnHeight + maxHeight);
        Vector3 destinationPosition = new Vector3(Random.Range(xCenteredPosition - m_destinationOffset, xCenteredPosition + m_destinationOffset), lowestYPosition + m_destinationHeight);

        MeteoriteController meteoriteController = new MeteoriteController(m_meteoritePrefab, m_impactEffect, m_impactAudio,
                                                                        spawnPosition, destinationPosition, m_baseMeteoriteSpeed);

        m_activeMeteorites.Add(meteoriteController);

        EstimateNextMeteoriteTimeStamp(ApprovalRatingManager.Instance.GetLevel());
    }

    void EstimateNextMeteoriteTimeStamp(ApprovalRatingManager.ApprovalLevel approvalLevel, bool overrideTime = true)
    {
        // Returns early only when not overriding and a spawn is already scheduled.
        if (m_nextMeteoriteTimeStamp != 0.0f && !overrideTime)
            return;

        if (!CanCreateMeteorite())
        {
            // Cleared to 0 so FixedUpdate reschedules once the conditions hold again.
            m_nextMeteoriteTimeStamp = 0.0f;
            return;
        }

        m_nextMeteoriteTimeStamp = Time.time + Random.Range(m_meteoriteWaitingRange.x, m_meteoriteWaitingRange.y) / LevelConfig.Instance.m_meteoriteFrequencyFactor;
        m_showAdvisor = true;
    }

    bool IsMeteoriteReady()
    {
        // Outside the Playing state, an overdue spawn waits and fires on the first tick back in
        // Playing.
        return  MainLoop.Instance.State == MainLoop.MainLoopState.Playing &&
                m_nextMeteoriteTimeStamp != 0.0f &&
                CanCreateMeteorite() &&
                m_nextMeteoriteTimeStamp <= Time.time;
    }

    bool IsReadyToShowAdvisor()
    {
        return	m_nextMeteoriteTimeStamp != 0.0f
            &&  CanCreateMeteorite()
                &&  m_showAdvisor
                &&  m_nextMeteoriteTimeStamp - m_timeBeforeShowAdvisor <= Time.time;
    }

    public bool CanCreateMeteorite()
    {
        // The comparison is strict, so a population exactly equal to the minimum gets no
        // meteorites.
        return ResidentialManager.Instance.TotalPopulationReal > m_minPopulationForMeteorite
            && LevelConfig.Instance.m_meteoritesEnabled
            && LevelConfig.Instance.m_meteoriteFrequencyFactor != 0.0f;
    }

    public SavingData Save()
    {
        SavingData savingData = new SavingData();

        savingData.m_showAdvisor = m_showAdvisor;
        // Stored relative to Time.time because Time.time restarts in a new session; Load adds it
        // back. 0 (nothing scheduled) stays 0.
        savingData.m_nextMeteoriteTimeStamp = m_nextMeteoriteTimeStamp != 0.0f ? m_nextMeteoriteTimeStamp - Time.time : 0.0f;
        savingData.m_activeMeteorites = new MeteoriteController.SavingData[m_activeMeteorites.Count];

        for(int i = 0, c = m_activeMeteorites.Count; i < c; ++i)
            savingData.m_activeMeteorites[i] = m_activeMeteorites[i].Save();

        return savingData;
    }

    public void Load(SavingData save)
    {
        // A saved value of 0 stays 0, so if no spawn was scheduled, one is scheduled once the
        // conditions hold.
        m_nextMeteoriteTimeStamp = save.m_nextMeteoriteTimeStamp != 0.0f ? Time.time + save.m_nextMeteoriteTimeStamp : 0.0f;
        m_showAdvisor = save.m_showAdvisor;

        // Adds to the current list without clearing it first.
        for(int i = 0, c = save.m_activeMeteorites.Length; i < c; ++i)
        {
            var meteorite = new MeteoriteController();
            meteorite.Load(save.m_activeMeteorites[i], m_meteoritePrefab, m_impactEffect, m_impactAudio);

            m_activeMeteorites.Add(meteorite);
        }
    }

    private float EstimateMaxHeight()
    {
        // The camera's upper reach is its vertical limit plus its zoom limit; the spawn height
        // uses the higher of this and the tallest block.
        float cameraMax = CameraController.Instance.m_verticalLimits.y + CameraController.Instance.m_zoomLimits.y;
        float highestBlockMax = MainLoop.Instance.GetHigherBlockPosition().y;

        return (cameraMax > highestBlockMax) ? cameraMax : highestBlockMax;
    }
}
