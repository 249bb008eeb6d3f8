// The block prefabs of the levels and the blocks setup that lists them: each block is a one-unit
// high box of blank art, a box collider and a body on the blocks' layer, tagged "Block", with the
// block class of its type and what that class reads: suppliers' output, the state pictures of
// houses and offices, the windmill's wheel, the solar plant's trigger over its roof, the tree's
// overlap trigger, the vehicles with their waypoints, the tunnel's plane, the stations' choppers
// and one special building per milestone (the last one a rocket).
// Residential and office blocks merge into a level-2 block twice as wide.
using System.Collections.Generic;
using Balancity;
using UnityEngine;

namespace Host
{
    public static class Blocks
    {
        public static BlocksSetup Setup(Transform parent)
        {
            BlocksSetup setup = Host.Build.Child("BlocksSetup", parent).AddComponent<BlocksSetup>();
            var types = new List<BlocksSetup.BlockTypeSetup>
            {
                Type(BlockType.Basic, Level(Block<BaseBlock>("Basic", 1f))),
                Type(BlockType.Residential, Mergeable(Block<Residential>("Residential", 1f)), Level(Block<Residential>("Residential2", 2f))),
                Type(BlockType.Office, Mergeable(Block<Office>("Office", 1f)), Level(Block<Office>("Office2", 2f))),
                Type(BlockType.PowerPlant, Level(Block<PowerPlant>("PowerPlant", 1f))),
                Type(BlockType.Windmill, Level(Windmill())),
                Type(BlockType.SolarPlant, Level(SolarPlant())),
                Type(BlockType.Tree, Level(Tree())),
                Type(BlockType.Terrace, Level(Block<Terrace>("Terrace", 2f))),
                Type(BlockType.Highway, Level(Highway())),
                Type(BlockType.Elevator, Level(Elevator())),
                Type(BlockType.TrainStation, Level(TrainStation())),
                Type(BlockType.PlaneTunnel, Level(PlaneTunnel())),
                Type(BlockType.ControlTower, Level(Block<ControlTower>("ControlTower", 1f))),
                Type(BlockType.FireStation, Level(Station<FireStation>("FireStation"))),
                Type(BlockType.PoliceStation, Level(Station<PoliceStation>("PoliceStation"))),
                Type(BlockType.Hospital, Level(Station<Hospital>("Hospital"))),
                Type(BlockType.SpecialBuilding, Level(Block<SpecialBuilding>("Monument", 1f)), Level(RocketBuilding())),
            };
            Host.Build.Set(setup, "m_blockSetup", types.ToArray());
            foreach (Residential house in Prefabs<Residential>(types))
            {
                house.m_powerConsumption = 1;
                house.m_workConsumption = 1;
                foreach (string state in new[] { "m_spriteNormal", "m_spritePolluted", "m_spriteHappy", "m_spriteAbandoned", "m_spriteNoEnergy" })
                {
                    Host.Build.Set(house, state, Host.Build.Sprite(house.m_ghostBlockAreaSize, 1f));
                }
            }
            // The apartments hold more people and need an elevator close by.
            Residential apartments = types[1].m_levels[1].m_prefab.GetComponent<Residential>();
            Host.Build.Set(apartments, "m_defaultPopulation", 25);
            Host.Build.Set(apartments, "m_happyPopulation", 30);
            apartments.m_needsElevatorDistance = 3f;
            // The office towers come with the first challenge.
            types[2].m_levels[0].m_nextStateRequiredUnlockables = ProgressionManager.Instance.GetGlobalConfig().MissionsConfiguration.m_challenges[0].m_unlockables;
            foreach (Office office in Prefabs<Office>(types))
            {
                office.m_powerConsumption = 2;
                office.m_workOutput = 10;
                office.m_spriteNormal = Host.Build.Sprite(office.m_ghostBlockAreaSize, 1f);
                office.m_spriteNoEnergy = Host.Build.Sprite(office.m_ghostBlockAreaSize, 1f);
            }
            foreach (PowerPlant plant in Prefabs<PowerPlant>(types))
            {
                plant.m_powerOutput = 12;
                plant.m_polutionFactor = 0.5f;
            }
            foreach (BlocksSetup.BlockTypeSetup type in types)
            {
                foreach (BlocksSetup.BlockSetupLevels level in type.m_levels)
                {
                    Host.Build.Set(level.m_prefab.GetComponent<BaseBlock>(), "m_blockLevel", System.Array.IndexOf(type.m_levels, level));
                }
            }
            return setup;
        }

        static IEnumerable<T> Prefabs<T>(List<BlocksSetup.BlockTypeSetup> types) where T : BaseBlock
        {
            foreach (BlocksSetup.BlockTypeSetup type in types)
            {
                foreach (BlocksSetup.BlockSetupLevels level in type.m_levels)
                {
                    T block = level.m_prefab.GetComponent<T>();
                    if (block != null)
                    {
                        yield return block;
                    }
                }
            }
        }

        static BlocksSetup.BlockTypeSetup Type(BlockType type, params BlocksSetup.BlockSetupLevels[] levels)
        {
            var setup = new BlocksSetup.BlockTypeSetup();
            setup.m_type = type;
            setup.m_levels = levels;
            return setup;
        }

        static BlocksSetup.BlockSetupLevels Level(GameObject prefab)
        {
            var level = new BlocksSetup.BlockSetupLevels();
            level.m_prefab = prefab;
            level.m_nextStateChecks = new BlocksSetup.NextStateCheckPoints[0];
            return level;
        }

        // A block that merges with the same block on its right into the next level, placed
        // between the two.
        static BlocksSetup.BlockSetupLevels Mergeable(GameObject prefab)
        {
            BlocksSetup.BlockSetupLevels level = Level(prefab);
            level.m_nextStateOffset = new Vector2(0.5f, 0f);
            var right = new BlocksSetup.NextStateCheckPoints();
            right.m_checkCoord = new[] { new Vector2(1f, 0f) };
            level.m_nextStateChecks = new[] { right };
            return level;
        }

        public static GameObject Block<T>(string name, float width) where T : BaseBlock
        {
            GameObject prefab = Host.Build.Prefab(name);
            prefab.layer = Scenes.BlocksLayer;
            prefab.tag = "Block";
            prefab.AddComponent<SpriteRenderer>().sprite = Host.Build.Sprite(width, 1f);
            prefab.AddComponent<BoxCollider2D>().size = new Vector2(width, 1f);
            prefab.AddComponent<Rigidbody2D>();
            T block = prefab.AddComponent<T>();
            block.m_spawnAudioClip = Host.Build.Sound(name + "Spawn");
            block.m_destroyAudioClip = Host.Build.Sound(name + "Destroy");
            block.m_ghostBlockAreaSize = width;
            block.m_objectRadius = width * 0.5f;
            return prefab;
        }

        static GameObject Windmill()
        {
            GameObject prefab = Block<Windmill>("Windmill", 1f);
            Windmill windmill = prefab.GetComponent<Windmill>();
            windmill.m_powerOutput = 4;
            windmill.m_wheelRotationSpeed = 90f;
            windmill.m_wheelTransform = Host.Build.Child("Wheel", prefab.transform).transform;
            windmill.m_wheelTransform.localPosition = new Vector3(0f, 0.5f, 0f);
            windmill.m_wheelTransform.gameObject.AddComponent<SpriteRenderer>();
            return prefab;
        }

        // The solar plant heats what rests on its roof: a trigger just above it.
        static GameObject SolarPlant()
        {
            GameObject prefab = Block<SolarPlant>("SolarPlant", 1f);
            prefab.GetComponent<SolarPlant>().m_powerOutput = 6;
            BoxCollider2D roof = prefab.AddComponent<BoxCollider2D>();
            roof.isTrigger = true;
            roof.offset = new Vector2(0f, 0.75f);
            roof.size = new Vector2(0.9f, 0.4f);
            return prefab;
        }

        // A tree with the overlap trigger (its crown, higher than its trunk) by which a newer tree
        // dropped on it fades into it.
        static GameObject Tree()
        {
            GameObject prefab = Block<ParkTree>("Tree", 1f);
            GameObject overlap = Host.Build.Child("Overlap", prefab.transform);
            BoxCollider2D trigger = overlap.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(0.9f, 1.3f);
            overlap.AddComponent<ParkTreeOverlap>();
            return prefab;
        }

        static GameObject Highway()
        {
            GameObject prefab = Block<Highway>("Highway", 3f);
            Highway highway = prefab.GetComponent<Highway>();
            highway.m_carPrefabs = new[] { Vehicle("Car", 0.5f), Vehicle("Truck", 0.8f) };
            highway.m_movementWaypoints = new[] { new Vector2(-1.3f, 0.6f), new Vector2(1.3f, 0.6f) };
            return prefab;
        }

        static GameObject Elevator()
        {
            GameObject prefab = Block<Elevator>("Elevator", 1f);
            Elevator elevator = prefab.GetComponent<Elevator>();
            elevator.m_elevatorBoxPrefab = Vehicle("ElevatorBox", 0.4f);
            elevator.m_movementWaypoints = new[] { new Vector2(0f, -0.3f), new Vector2(0f, 0.3f) };
            return prefab;
        }

        static GameObject TrainStation()
        {
            GameObject prefab = Block<TrainStation>("TrainStation", 1f);
            prefab.GetComponent<TrainStation>().m_trainPrefabs = new[] { Vehicle("Train", 2f) };
            return prefab;
        }

        static GameObject PlaneTunnel()
        {
            GameObject prefab = Block<PlaneTunnel>("PlaneTunnel", 2f);
            PlaneTunnel tunnel = prefab.GetComponent<PlaneTunnel>();
            Host.Build.Set(tunnel, "m_airplaneSpawnTime", 5f);
            Host.Build.Set(tunnel, "m_airplanePrefab", new[] { Airplane() });
            return prefab;
        }

        // A plane: a kinematic body flying by its velocity, its trigger finding the blocks it
        // meets and the tunnel it docks in; tapped on the tap actors' layer.
        static GameObject Airplane()
        {
            GameObject prefab = Host.Build.Prefab("Airplane");
            prefab.layer = Scenes.TapActorsLayer;
            prefab.AddComponent<SpriteRenderer>().sprite = Host.Build.Sprite(1.5f, 0.5f);
            BoxCollider2D collider = prefab.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(1.5f, 0.5f);
            collider.isTrigger = true;
            prefab.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            Airplane plane = prefab.AddComponent<Airplane>();
            Host.Build.Set(plane, "m_collisionMask", new LayerMask { value = 1 << Scenes.BlocksLayer });
            Host.Build.Set(plane, "m_avoidTestPos", new Vector3(3f, 0f, 0f));
            Host.Build.Set(plane, "m_avoidTestSize", new Vector2(3f, 1f));
            Host.Build.Set(plane, "m_arriveAudioClip", Host.Build.Sound("PlaneArrive"));
            Host.Build.Set(plane, "m_explosionAudioClip", Host.Build.Sound("PlaneExplosion"));
            return prefab;
        }

        // The last milestone's building: a launch pad with a rocket that lifts off after a while,
        // pushing what is near away, and unlocks its achievement out of sight.
        static GameObject RocketBuilding()
        {
            GameObject prefab = Block<SpecialBuilding>("RocketBase", 1f);
            GameObject go = Host.Build.Child("Rocket", prefab.transform);
            go.transform.localPosition = new Vector3(0f, 1f, 0f);
            go.AddComponent<SpriteRenderer>().sprite = Host.Build.Sprite(0.5f, 1f);
            go.AddComponent<PointEffector2D>().enabled = false;
            Rocket rocket = go.AddComponent<Rocket>();
            rocket.m_timeToLaunch = 5f;
            rocket.m_enginePowerAccel = 1f;
            rocket.m_destroyHeight = 200f;
            rocket.m_particles = Host.Build.Child("Flames", go.transform);
            rocket.m_particles.SetActive(false);
            rocket.m_audio = Host.Build.Child("EngineSound", go.transform);
            rocket.m_audio.SetActive(false);
            rocket.m_rocketAchievement = ProgressionManager.Instance.GetGlobalConfig().GetAchievement(Configs.RocketAchievement);
            return prefab;
        }

        // A station with the chopper it keeps above it.
        static GameObject Station<T>(string name) where T : BasicStation
        {
            GameObject prefab = Block<T>(name, 1f);
            GameObject chopper = Host.Build.Prefab(name + "Chopper");
            chopper.AddComponent<SpriteRenderer>().sprite = Host.Build.Sprite(0.8f, 0.4f);
            chopper.AddComponent<Chopper>();
            prefab.GetComponent<T>().m_chopperPrefab = chopper;
            return prefab;
        }

        // A vehicle: blank art that the ground transport moves along its block.
        static GameObject Vehicle(string name, float width)
        {
            GameObject prefab = Host.Build.Prefab(name);
            prefab.AddComponent<SpriteRenderer>().sprite = Host.Build.Sprite(width, 0.3f);
            return prefab;
        }

        // A blank marker object (build area, denied spot, alert icon).
        public static GameObject Marker(string name)
        {
            GameObject prefab = Host.Build.Prefab(name);
            prefab.AddComponent<SpriteRenderer>();
            return prefab;
        }
    }
}
