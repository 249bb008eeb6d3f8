// The level scenes: the main loop with its level settings, the camera and background, the
// platforms, the kill zone below them, the scene-placed managers (the disasters' in Disasters.cs)
// and the HUD (Hud.cs), each with only what the level's scripts look up.
using System.Linq;
using Balancity;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // Layers of the level's objects, as the project's layer table names them.
        public const int BlocksLayer = 8;
        public const int PlatformLayer = 9;
        public const int TapActorsLayer = 10;

        public const string FreeBuildUid = "FreeBuild";

        static void BuildFreeBuild()
        {
            // Settings are built first because the tutorial is parented under the config's
            // transform. Since the config is still inactive, the tutorial only wakes when
            // BuildLevel activates the config.
            LevelConfig config = LevelSettings(FreeBuildUid);
            Tutorial(config.transform);
            BuildLevel(config);
        }

        // A level's settings, as the free build has them: its blocks, milestones, free-build goals
        // and disasters.
        static LevelConfig LevelSettings(string uid)
        {
            // The root stays inactive while its fields are filled in. BuildLevel activates it
            // first, in its final loop.
            GameObject root = Host.Build.Inactive("LevelConfig");
            LevelConfig config = root.AddComponent<LevelConfig>();
            config.m_levelUID = uid;
            // The music sound is named after the level, e.g. "FreeBuild" gives "FreeBuildMusic".
            // Scenarios that reuse these settings get their own uid's music in the same way.
            config.m_music = Host.Build.Sound(uid + "Music");
            config.m_usesGlobalFreebuildGlobal = true;
            config.m_useConcurrentGoalsLimit = false;
            config.m_cameraStartPos = new Vector2(0f, 4f);
            config.m_cameraStartZoom = 7f;
            config.m_blocksSetup = Blocks.Setup(root.transform);
            // The two arrays pair by index: milestone 1 caps height at 60 with population 20,
            // milestone 2 at 150 with 60, milestone 3 at 300 with 150.
            config.m_milestoneSetup = Milestones(root.transform, new[] { 60, 150, 300 }, new[] { 20, 60, 150 });
            config.m_smogEnabled = true;
            config.m_smogPowerPlantFactor = 4;
            config.m_meteoritesEnabled = true;
            return config;
        }

        // Each milestone's height limit and the population that lets its building be built.
        static MilestoneSetup Milestones(Transform parent, int[] heights, int[] populations)
        {
            // ProgressionManager.Instance must already be available here. BuildBoot is what
            // creates that manager, so the boot scene has to be built before any level.
            GlobalConfig global = ProgressionManager.Instance.GetGlobalConfig();
            MilestoneSetup setup = Host.Build.Child("MilestoneSetup", parent).AddComponent<MilestoneSetup>();
            // The milestone count comes from heights alone. populations must be at least as long,
            // or the loop throws on a missing index.
            setup.m_milestones = new MilestoneSetup.MilestoneConfig[heights.Length];
            for (int i = 0; i < heights.Length; i++)
            {
                setup.m_milestones[i] = new MilestoneSetup.MilestoneConfig();
                setup.m_milestones[i].m_maxHeight = heights[i];
                setup.m_milestones[i].m_maxPopulation = populations[i];
                // The suffix is i + 1, computed before it is appended, so the first milestone uses
                // suffix 1 and the third uses suffix 3.
                setup.m_milestones[i].m_achievement = global.GetAchievement(Configs.MilestoneAchievement + (i + 1));
            }
            return setup;
        }

        // A level: its settings (already built, inactive), then everything its scripts look up.
        static void BuildLevel(LevelConfig config)
        {
            // Every root here is created inactive and only activated together at the end, once all
            // fields are wired.
            GameObject mainLoop = Host.Build.Inactive("MainLoop");
            mainLoop.AddComponent<MainLoop>();
            mainLoop.AddComponent<GameInput>();

            GameObject managers = Host.Build.Inactive("Managers");
            // Read once here and captured by the height-achievement lambda below.
            GlobalConfig global = ProgressionManager.Instance.GetGlobalConfig();
            managers.AddComponent<ApprovalRatingManager>();
            Disasters(managers);
            managers.AddComponent<ChopperManager>();
            // PowerupMgr is found by its full name in the game's assembly and added through the
            // Type overload, because this code does not reference it as a type.
            Component powerups = managers.AddComponent(typeof(MainLoop).Assembly.GetType("Balancity.PowerupMgr"));
            Host.Build.Set(powerups, "m_powerupPrefabs", PowerupButtons());
            Smog(managers);

            GameObject scenario = Host.Build.Inactive("ScenarioBasics");
            ScenarioBasics basics = scenario.AddComponent<ScenarioBasics>();
            GameObject heightLimit = Host.Build.Child("HeightLimit", scenario.transform);
            heightLimit.AddComponent<SpriteRenderer>();
            SpriteRenderer recordBar = Host.Build.Child("RecordBar", scenario.transform).AddComponent<SpriteRenderer>();
            Host.Build.Set(basics, "m_heightLimit", heightLimit);
            Host.Build.Set(basics, "m_heightMaxBar", recordBar);
            Host.Build.Set(basics, "m_blockExplosionFX", Effect("BlockExplosion"));
            Host.Build.Set(basics, "m_sharePicturePanelPrefab", SharePicturePanel());
            basics.m_maxHeightReachStepDuration = 0.5f;
            // The curve starts at 1, peaks at 1.5 at time 0.5 and returns to 1 at time 1.
            basics.m_maxHeightAnimScale = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 1.5f), new Keyframe(1f, 1f));
            basics.m_maxHeightSpeed = 20f;
            basics.m_heightPerCredit = 10;
            // One entry per height in Configs.AchievementHeights, each keyed by HeightAchievement
            // plus that height. ToArray turns the query into the array the field holds.
            Host.Build.Set(basics, "m_heightAchievements", Configs.AchievementHeights.Select(height => new ScenarioBasics.HeightAchievement
            {
                m_height = height,
                m_achievement = global.GetAchievement(Configs.HeightAchievement + height),
            }).ToArray());

            GameObject camera = LevelCamera();

            GameObject world = Host.Build.Inactive("World");
            Background(world.transform);
            // The colliders are 5 wide and centred at x = -3 and x = 3, so they span -5.5 to -0.5
            // and 0.5 to 5.5. That leaves a 1-unit gap around x = 0.
            Platform(world.transform, "PlatformLeft", new Vector2(-3f, -0.5f), new Vector2(5f, 1f));
            Platform(world.transform, "PlatformRight", new Vector2(3f, -0.5f), new Vector2(5f, 1f));
            GameObject killZone = Host.Build.Child("GameOverTrigger", world.transform);
            // The kill zone sits at y = -20. It is 200 by 4, so it covers x from -100 to 100 and y
            // from -22 to -18, well below the platforms.
            killZone.transform.position = new Vector3(0f, -20f, 0f);
            BoxCollider2D killCollider = killZone.AddComponent<BoxCollider2D>();
            killCollider.size = new Vector2(200f, 4f);
            // As a trigger it reports blocks entering it instead of stopping them.
            killCollider.isTrigger = true;
            Host.Build.Set(killZone.AddComponent<GameOverTrigger>(), "m_gameOverSequencePrefab", GameOverSequence());

            GameObject hud = Hud(config);
            // This must come after Hud, because it reads the Canvas from the HUD object and
            // parents the manager under it.
            FriendHeights(hud);

            // Activation runs in this order: settings first, then scenario, camera, managers,
            // world, main loop and HUD last. Each object's components wake as it is switched on.
            foreach (GameObject go in new[] { config.gameObject, scenario, camera, managers, world, mainLoop, hud })
            {
                go.SetActive(true);
            }
        }

        // The friends' best heights beside the tower: a marker per friend, on the HUD's canvas.
        static void FriendHeights(GameObject hud)
        {
            FriendHeightManager manager = Host.Build.Child("FriendHeights", hud.transform).AddComponent<FriendHeightManager>();
            manager.m_canvas = hud.GetComponent<Canvas>();
            // The marker is built as a prefab and kept as the manager's template for friend
            // markers, not placed in the scene itself.
            GameObject marker = Host.Build.Prefab("FriendMarker");
            // RectTransform lets the marker be laid out on the HUD's canvas.
            marker.AddComponent<RectTransform>();
            FriendHeightMarker friend = marker.AddComponent<FriendHeightMarker>();
            // The picture is the button's own Image, and a click goes to the marker's
            // OnButtonClick.
            Button button = Host.Build.Button("Friend", marker.transform, null, friend.OnButtonClick);
            Host.Build.Set(friend, "m_picture", button.GetComponent<Image>());
            Text name = Host.Build.Label("FriendName", marker.transform, null);
            // The name label starts hidden.
            name.gameObject.SetActive(false);
            Host.Build.Set(friend, "m_nameText", name);
            manager.m_friendMarkerTemplate = marker;
        }

        // The smog layer: clouds across the sky that the smog manager fades in with the power
        // plants.
        static void Smog(GameObject managers)
        {
            var clouds = new System.Collections.Generic.List<SpriteRenderer>();
            // Two clouds, placed at x = -10 + 20i: i = 0 gives -10 and i = 1 gives 10, both at
            // height 8.
            for (int i = 0; i < 2; i++)
            {
                GameObject cloud = Host.Build.Child("Smog" + i, managers.transform);
                cloud.transform.position = new Vector3(-10f + 20f * i, 8f, 0f);
                clouds.Add(cloud.AddComponent<SpriteRenderer>());
            }
            // The manager receives the List itself rather than an array.
            Host.Build.Set(managers.AddComponent<SmogManager>(), "m_clouds", clouds);
        }

        // The main camera with its controller, and the background that moves with it: clouds,
        // fog and a parallax layer.
        static GameObject LevelCamera()
        {
            GameObject cameraObject = Host.Build.Inactive("MainCamera");
            // The "MainCamera" tag is what Unity's Camera.main looks for.
            cameraObject.tag = "MainCamera";
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            // The grayscale effect starts disabled.
            cameraObject.AddComponent<GameOverGrayscale>().enabled = false;
            CameraController controller = cameraObject.AddComponent<CameraController>();
            // The controller's pan and zoom ranges: x from -20 to 20, y from -3 to 10, zoom from 4
            // to 20.
            controller.m_horizontalLimits = new Vector2(-20f, 20f);
            controller.m_verticalLimits = new Vector2(-3f, 10f);
            controller.m_zoomLimits = new Vector2(4f, 20f);
            // The shakes, their frequency being a period in seconds. Ending the drill's shake aborts
            // only its own priority, so every other shake ranks above it but the landings'.
            Host.Build.Set(controller, "m_collisionJitterParams", new JitterParams { m_time = 0.3f, m_amplitude = 0.1f, m_frequency = 0.11f, m_priority = 0 });
            Host.Build.Set(controller, "m_drillBlockJitterParams", new JitterParams { m_time = 1f, m_amplitude = 0.1f, m_frequency = 0.11f, m_priority = 1 });
            Host.Build.Set(controller, "m_destroyBlockJitterParams", new JitterParams { m_time = 0.5f, m_amplitude = 0.2f, m_frequency = 0.11f, m_priority = 2 });
            Host.Build.Set(controller, "m_shockwaveJitterParams", new JitterParams { m_time = 0.8f, m_amplitude = 0.3f, m_frequency = 0.11f, m_priority = 2 });
            Host.Build.Set(controller, "m_gameOverJitterParams", new JitterParams { m_time = 1.5f, m_amplitude = 0.5f, m_frequency = 0.17f, m_priority = 3 });
            Host.Build.Set(controller, "m_earthquakeJitterParams", new JitterParams { m_time = 1f, m_amplitude = 0.2f, m_frequency = 20f });
            Host.Build.Set(controller, "m_kineticForFullAmplitude", 100f);

            return cameraObject;
        }

        static void Background(Transform parent)
        {
            GameObject background = Host.Build.Child("Background", parent);
            Clouds clouds = Host.Build.Child("Clouds", background.transform).AddComponent<Clouds>();
            // Four clouds drift between x = -30 and 30, up to height 30, with speed drawn from 0.2
            // to 0.6 and size from 0.8 to 1.5.
            clouds.m_count = 4;
            clouds.m_maxHeight = 30f;
            clouds.m_leftRightLimits = new Vector2(-30f, 30f);
            clouds.m_speedRange = new Vector2(0.2f, 0.6f);
            clouds.m_sizeRange = new Vector2(0.8f, 1.5f);
            clouds.m_cloudPrefab = Host.Build.Prefab("Cloud");
            // The cloud template needs a SpriteRenderer for its copies to draw.
            clouds.m_cloudPrefab.AddComponent<SpriteRenderer>();
            FogController fog = Host.Build.Child("Fog", background.transform).AddComponent<FogController>();
            Host.Build.Set(fog, "m_fogPrefab", Host.Build.Prefab("Fog"));
            Host.Build.Set(fog, "m_speedRange", new Vector2(0.1f, 0.3f));
            Host.Build.Set(fog, "m_borderLimits", new Vector2(-30f, 30f));
            Host.Build.Set(fog, "m_fogsToSpawn", 2);
            // FogEntity is a non-public type nested in FogController, so the empty array of it is
            // created by reflection. With no entries, there is no initial fog to place.
            Host.Build.Set(fog, "m_initialFog", System.Array.CreateInstance(typeof(FogController).GetNestedType("FogEntity", System.Reflection.BindingFlags.NonPublic), 0));
            GameObject hills = Host.Build.Child("Hills", background.transform);
            hills.AddComponent<SpriteRenderer>();
            // A factor of 0.5 on the hills' horizontal parallax.
            hills.AddComponent<ParallaxEffect>().m_parallaxFactorX = 0.5f;
        }

        static Platform Platform(Transform parent, string name, Vector2 position, Vector2 size)
        {
            GameObject go = Host.Build.Child(name, parent);
            // The tag "Platform" and the platform layer (9) mark these objects. BlocksLayer and
            // TapActorsLayer are not set anywhere in this code.
            go.tag = "Platform";
            go.layer = PlatformLayer;
            go.transform.position = position;
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<BoxCollider2D>().size = size;
            go.AddComponent<Rigidbody2D>();
            return go.AddComponent<Platform>();
        }
    }
}
