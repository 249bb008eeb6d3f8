/*
 * Owns one meteorite from spawn to cleanup, as a plain class rather than a component. It creates a
 * Meteorite under MeteoriteManager and launches it at the destination. The meteorite ends either
 * when it falls to the destination's height, or when it collides, which plays impact audio and a
 * particle effect first. IsFinished tells MeteoriteManager when to call CleanController and drop
 * the controller. Save and Load keep positions, speed and the impact flag so a meteorite can be
 * rebuilt in flight.
 */
using UnityEngine;
using UnityEngine.Events;
using Balancity;

public class MeteoriteController
{
    [System.Serializable]
    public class SavingData
    {
        public float spawnPosX;
        public float spawnPosY;
        public float destinationPosX;
        public float destinationPosY;
        public float currentPosX;
        public float currentPosY;
        public float speed;
        public bool impacted;
    }

    ParticleSystemEffect    m_impactTemplate;
    AudioClip               m_impactAudio;
    Meteorite               m_meteoriteEntity = null;
    ParticleSystemEffect    m_impactInstance = null;
    AudioSource             m_impactAudioInstance = null;
    float                   m_speed = 0.0f;
    Vector3                 m_spawnPosition = Vector3.zero;
    Vector3                 m_destinationPosition = Vector3.zero;
    Vector3                 m_direction = Vector3.zero;
    /// <summary>
    /// Set in three ways: on reaching the destination height, when the entity is destroyed outside
    /// a collision, or when the impact particles finish.
    /// </summary>
    bool                    m_isFinished = false;
    bool                    m_impacted = false;

    public bool IsFinished { get { return m_isFinished; } }

    public System.Action OnMeteoriteImpact = null;
    public System.Action OnMeteoriteLeaveScreen = null;

    const float             kMagnitudeThreshold = 0.1f;

    /// <summary>
    /// Leaves every field empty; MeteoriteManager.Load fills it through Load, which also creates
    /// the entity.
    /// </summary>
    public MeteoriteController()
    {
        
    }

    public MeteoriteController(Meteorite template, ParticleSystemEffect impactTemplate, AudioClip impactSound,
            Vector3 spawnPos, Vector3 destinationPos, float speed)
    {
        m_isFinished = false;
        m_impacted = false;
        m_impactTemplate = impactTemplate;
        m_impactAudio = impactSound;

        m_spawnPosition = spawnPos;
        m_destinationPosition = destinationPos;
        m_speed = speed;

        CreateEntity(template, spawnPos);
    }

    void CreateEntity(Meteorite template, Vector3 spawnPos)
    {
        // Parented to MeteoriteManager, then placed at the world spawn position.
        m_meteoriteEntity = GameObject.Instantiate<Meteorite>(template, MeteoriteManager.Instance.transform, false);
        m_meteoriteEntity.transform.position = spawnPos;
        // Each handler unsubscribes the other, so only one of the two ending paths marks the
        // meteorite finished.
        m_meteoriteEntity.OnCollision += OnMeteoriteCollide;
        m_meteoriteEntity.OnDestroyMeteorite += OnMeteoriteDestroyed;

        // The direction is taken from the position passed in. After Load, that is the saved
        // current position, so the path aims at the destination from where the meteorite was.
        var direction = (m_destinationPosition - spawnPos).normalized;
        m_meteoriteEntity.SetDirection(direction, m_speed);
        m_meteoriteEntity.ShowParticles();
    }

    public void UpdateMeteorite(float deltaTime)
    {
        if (m_meteoriteEntity != null)
        {
            // Only height is compared: the meteorite finishes once it reaches or drops below the
            // destination's y, whatever its x.
            if (IsNearToDestination())
            {
                m_isFinished = true;

                if(OnMeteoriteLeaveScreen != null)
                    OnMeteoriteLeaveScreen();

                DestroyMeteorite();
            }
        }
    }

    bool IsNearToDestination()
    {
        // A destroyed Unity object compares equal to null, so this is false once the entity is
        // gone.
        if(m_meteoriteEntity != null)
            return m_meteoriteEntity.transform.position.y <= m_destinationPosition.y;

        return false;
    }

    void OnMeteoriteDestroyed()
    {
        m_meteoriteEntity.OnCollision -= OnMeteoriteCollide;
        m_isFinished = true;
    }

    private void OnMeteoriteCollide(Collision2D obj)
    {
        // Stops the entity's OnDestroy from marking the meteorite finished at once. Finishing
        // waits for the impact particles' callback, so the manager keeps this controller, and its
        // effect, until they end.
        m_meteoriteEntity.OnDestroyMeteorite -= OnMeteoriteDestroyed;

        if(OnMeteoriteImpact != null)
            OnMeteoriteImpact();

        // Saved, so that Load restarts an impacted meteorite from its spawn point.
        m_impacted = true;

        CreateImpactAudio();

        DestroyMeteorite(true, () => 
            {
                m_isFinished = true;
            });
    }

    void DestroyMeteorite(bool showDestroyParticles = false, System.Action onParticleFinished = null)
    {
        // The effect is created before Destroy. Destroy is deferred to the end of the frame, so
        // the entity's position can still be read for the effect.
        if (showDestroyParticles)
            CreateImpactEffect(onParticleFinished);

        GameObject.Destroy(m_meteoriteEntity.gameObject);
    }
    
    void CreateImpactAudio()
    {
        // Only one impact sound per controller: any earlier one is stopped and removed first.
        if(m_impactAudioInstance != null)
        {
            m_impactAudioInstance.Stop();
            GameObject.Destroy(m_impactAudioInstance.gameObject);
        }
        
        m_impactAudioInstance = AudioManager.Instance.PlayClip2d(m_impactAudio);
    }

    void CreateImpactEffect(System.Action onParticleFinished)
    {
        if (m_impactInstance != null)
        {
            m_impactInstance.StopEffect();
            GameObject.Destroy(m_impactInstance.gameObject);
        }

        m_impactInstance = GameObject.Instantiate<ParticleSystemEffect>(m_impactTemplate, MeteoriteManager.Instance.transform, false);
        m_impactInstance.transform.position = m_meteoriteEntity.transform.position;
        
        m_impactInstance.StartEffect(onParticleFinished);
    }

    /// <summary>
    /// Removes whichever of the entity, effect and sound still exist; MeteoriteManager calls this
    /// once IsFinished is true.
    /// </summary>
    public void CleanController()
    {
        if (m_meteoriteEntity != null)
            GameObject.Destroy(m_meteoriteEntity.gameObject);

        if (m_impactInstance != null)
            GameObject.Destroy(m_impactInstance.gameObject);

        if(m_impactAudioInstance != null)
            GameObject.Destroy(m_impactAudioInstance.gameObject);
    }

    public SavingData Save()
    {
        var savingData = new SavingData();

        savingData.spawnPosX = m_spawnPosition.x;
        savingData.spawnPosY = m_spawnPosition.y;
        savingData.destinationPosX = m_destinationPosition.x;
        savingData.destinationPosY = m_destinationPosition.y;

        // After the entity is gone the current position stays 0, 0.
        if (m_meteoriteEntity != null)
        {
            savingData.currentPosX = m_meteoriteEntity.transform.position.x;
            savingData.currentPosY = m_meteoriteEntity.transform.position.y;
        }

        savingData.speed = m_speed;
        savingData.impacted = m_impacted;

        return savingData;
    }

    public void Load(SavingData save, Meteorite template, ParticleSystemEffect impact, AudioClip impactSound)
    {
        m_impactTemplate = impact;
        m_impactAudio = impactSound;

        m_spawnPosition = new Vector3(save.spawnPosX, save.spawnPosY, 0.0f);
        // The two-argument Vector3 sets z to 0, the same as the spawn position.
        m_destinationPosition = new Vector3(save.destinationPosX, save.destinationPosY);

        m_speed = save.speed;
        m_impacted = save.impacted;

        // A meteorite that had impacted flies again from its spawn point; otherwise it resumes
        // from where it was. For example, current (1,5) and destination (2,-3) relaunch from (1,5)
        // toward (2,-3). IsFinished starts false either way.
        CreateEntity(template, m_impacted ? m_spawnPosition : new Vector3(save.currentPosX, save.currentPosY, 0.0f));
    }
}
