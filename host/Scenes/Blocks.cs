// The block prefabs of the levels and the blocks setup that lists them: each block is a one-unit
// square with blank art, a box collider and a body on the blocks' layer, and the block class of
// its type. Residential and office blocks merge into a level-2 block twice as wide.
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
                Type(BlockType.Tree, Level(Block<ParkTree>("Tree", 1f))),
            };
            Host.Build.Set(setup, "m_blockSetup", types.ToArray());
            foreach (Residential house in Prefabs<Residential>(types))
            {
                house.m_powerConsumption = 1;
                house.m_workConsumption = 1;
            }
            foreach (Office office in Prefabs<Office>(types))
            {
                office.m_powerConsumption = 2;
                office.m_workOutput = 10;
            }
            foreach (PowerPlant plant in Prefabs<PowerPlant>(types))
            {
                plant.m_powerOutput = 12;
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

        // A blank marker object (build area, denied spot, alert icon).
        public static GameObject Marker(string name)
        {
            GameObject prefab = Host.Build.Prefab(name);
            prefab.AddComponent<SpriteRenderer>();
            return prefab;
        }
    }
}
