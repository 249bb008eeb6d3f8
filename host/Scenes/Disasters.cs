// The level's disaster managers with their timings, population minimums and prefabs: the fire on a
// block, the protesters, the robber with the robbed citizen, the fallen citizens, the earthquake's
// siren and the meteorite with its impact. What a station's chopper ends sits on the tap actors'
// layer with a trigger, so a tap finds it.
using Balancity;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Adds every disaster manager to one shared object. The GlobalConfig is read from
        /// ProgressionManager's instance, so that instance must be ready before this runs.
        /// </summary>
        static void Disasters(GameObject managers)
        {
            GlobalConfig global = ProgressionManager.Instance.GetGlobalConfig();
            FireMgr fires = managers.AddComponent<FireMgr>();
            // The achievements are fetched with the same Configs constants that built them, so an
            // id changed there carries over here.
            fires.m_fireFighterAchievement = global.GetAchievement(Configs.FireFighter);
            fires.m_neroAchievement = global.GetAchievement(Configs.Nero);
            // The fire is a 1 × 1 tap target made by Target.
            fires.m_fireVFX = Target<Fire>("Fire", 1f, 1f);
            fires.m_fireStationSafeRadius = 3f;
            fires.m_fireLoopSound = Host.Build.Sound("FireLoop");
            // Ranges are (low, high) pairs: the fire timer runs 60 to 120 and the spreading timer
            // 15 to 30.
            fires.m_fireTimerRange = new Vector2(60f, 120f);
            fires.m_fireSpreadingTimerRange = new Vector2(15f, 30f);

            // Both fallen figures come from one helper. Only the citizen goes to
            // FallenCitizenManager, while the protester goes to the riot prefab and to
            // RiotManager.
            GameObject citizen = FallenCitizen("FallenCitizen");
            GameObject protester = FallenCitizen("FallenProtester");
            FallenCitizenManager fallen = managers.AddComponent<FallenCitizenManager>();
            fallen.m_citizenSaviorAchievement = global.GetAchievement(Configs.CitizenSavior);
            fallen.m_helpMeSound = Host.Build.Sound("CitizenHelpMe");
            fallen.m_helpMeSoundPitchRange = new Vector2(0.9f, 1.1f);
            fallen.m_citizenPrefab = new[] { citizen };
            fallen.m_citizenTorqueRange = new Vector2(-30f, 30f);

            RiotManager riots = managers.AddComponent<RiotManager>();
            riots.m_repressorAchievement = global.GetAchievement(Configs.Repressor);
            GameObject protesters = Target<Riot>("Protesters", 1f, 0.5f);
            // The Riot component is added by Target, so GetComponent finds it on the prefab just
            // built.
            protesters.GetComponent<Riot>().m_setFireTimeRange = new Vector2(10f, 20f);
            protesters.GetComponent<Riot>().m_fallenProtester = protester;
            Host.Build.Set(riots, "m_riotLoopSound", Host.Build.Sound("RiotChant"));
            Host.Build.Set(riots, "m_riotTimerRange", new Vector2(90f, 180f));
            Host.Build.Set(riots, "m_protesterPrefab", protesters);
            Host.Build.Set(riots, "m_protesterFallenPrefab", protester);
            // Minimum populations from lowest to highest are robbery 30, riots 40, earthquakes 50
            // and meteorite 60. The fire manager is given no minimum here.
            Host.Build.Set(riots, "m_minPopulationForRiots", 40);

            RobberyManager robberies = managers.AddComponent<RobberyManager>();
            robberies.m_helpMeSound = Host.Build.Sound("VictimHelpMe");
            robberies.m_helpMeSoundPitchRange = new Vector2(0.9f, 1.1f);
            robberies.m_robberyTimerRange = new Vector2(60f, 120f);
            robberies.m_minPopulationForRobbery = 30;
            robberies.m_criminalPrefab = Target<Robbery>("Robber", 0.3f, 0.5f);
            // The victim has only a sprite: no collider and no layer change, unlike the robber,
            // which goes through Target.
            GameObject victim = Host.Build.Prefab("RobbedCitizen");
            victim.AddComponent<SpriteRenderer>().sprite = Host.Build.Sprite(0.3f, 0.5f);
            robberies.m_citizenPrefab = new[] { victim };

            EarthquakeManager earthquakes = managers.AddComponent<EarthquakeManager>();
            earthquakes.m_sirenSound = Host.Build.Sound("EarthquakeSiren");
            earthquakes.m_earthquakeWaitTime = new Vector2(120f, 240f);
            earthquakes.m_earthquakeIntensity = new Vector2(1f, 2f);
            earthquakes.m_earthquakeDuration = new Vector2(6f, 10f);
            earthquakes.m_minPopulationForEarthquakes = 50;

            // Every meteorite field is set by name. It spawns with height 10 and offset 3 and aims
            // at height -5 with offset 3.
            MeteoriteManager meteorites = managers.AddComponent<MeteoriteManager>();
            Host.Build.Set(meteorites, "m_meteoritePrefab", Meteorite());
            Host.Build.Set(meteorites, "m_impactEffect", Effect("MeteoriteImpact").GetComponent<ParticleSystemEffect>());
            Host.Build.Set(meteorites, "m_impactAudio", Host.Build.Sound("MeteoriteImpact"));
            Host.Build.Set(meteorites, "m_baseMeteoriteSpeed", 8f);
            Host.Build.Set(meteorites, "m_meteoriteWaitingRange", new Vector2(120f, 240f));
            Host.Build.Set(meteorites, "m_spawnOffset", 3f);
            Host.Build.Set(meteorites, "m_spawnHeight", 10f);
            Host.Build.Set(meteorites, "m_destinationOffset", 3f);
            Host.Build.Set(meteorites, "m_destinationHeight", -5f);
            Host.Build.Set(meteorites, "m_minPopulationForMeteorite", 60);
        }

        // What a chopper ends: blank art and a trigger on the tap actors' layer.
        static GameObject Target<T>(string name, float width, float height) where T : ChopperTarget
        {
            GameObject prefab = Host.Build.Prefab(name);
            // Putting the prefab on TapActorsLayer is what GlobalConfig's m_tapActorsMask and the
            // toolbar's chopper and airplane masks select.
            prefab.layer = TapActorsLayer;
            prefab.AddComponent<SpriteRenderer>().sprite = Host.Build.Sprite(width, height);
            BoxCollider2D trigger = prefab.AddComponent<BoxCollider2D>();
            // The trigger takes the sprite's own width and height, so the tap area matches the
            // art: 0.3 × 0.5 for the robber and 1 × 1 for the fire.
            trigger.size = new Vector2(width, height);
            trigger.isTrigger = true;
            prefab.AddComponent<T>();
            return prefab;
        }

        // A citizen thrown off the city, with the body that its fall and spin need.
        static GameObject FallenCitizen(string name)
        {
            GameObject prefab = Target<FallenCitizen>(name, 0.3f, 0.5f);
            // The body keeps Unity's default dynamic type, unlike the meteorite's kinematic one.
            prefab.AddComponent<Rigidbody2D>();
            return prefab;
        }

        // A meteorite: a kinematic body flying at its speed, whose collider meets the blocks and
        // platforms, with its trail.
        static Meteorite Meteorite()
        {
            GameObject prefab = Host.Build.Prefab("Meteorite");
            Meteorite meteorite = prefab.AddComponent<Meteorite>();
            SpriteRenderer sprite = prefab.AddComponent<SpriteRenderer>();
            sprite.sprite = Host.Build.Sprite(1f, 1f);
            Rigidbody2D body = prefab.AddComponent<Rigidbody2D>();
            // A kinematic body is not moved by gravity or by collisions, so it goes only where its
            // script moves it.
            body.bodyType = RigidbodyType2D.Kinematic;
            Host.Build.Set(meteorite, "m_sprite", sprite);
            Host.Build.Set(meteorite, "m_collider", prefab.AddComponent<BoxCollider2D>());
            Host.Build.Set(meteorite, "m_rigidBody", body);
            Host.Build.Set(meteorite, "m_particles", Host.Build.Child("Trail", prefab.transform).AddComponent<ParticleSystem>());
            return meteorite;
        }

        // A one-shot particle effect (explosion, impact).
        static GameObject Effect(string name)
        {
            GameObject effect = Host.Build.Prefab(name);
            effect.AddComponent<ParticleSystem>();
            effect.AddComponent<ParticleSystemRenderer>();
            effect.AddComponent<ParticleSystemEffect>();
            return effect;
        }
    }
}
