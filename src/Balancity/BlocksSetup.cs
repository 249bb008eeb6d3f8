/*
 * Maps block types and level indexes to per-level setup: a prefab, a next-state offset, next-state
 * check points and required unlockables. Each lookup scans m_blockSetup for the first entry with a
 * matching type. Only when no entry matches is m_parentSetup asked, recursively, so a local entry
 * for a type hides the parent's entry completely, even for levels the local entry lacks. A
 * separate dictionary holds GameObject overrides keyed by type and level; AddBlockOverride fills
 * it, GetOverridedBlock reads it, and the prefab lookups here do not consult it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Balancity
{
    public class BlocksSetup : MonoBehaviour
    {
        [Serializable]
        public class NextStateCheckPoints
        {
            public Vector2[] m_checkCoord;
        }

        [Serializable]
        public class BlockSetupLevels
        {
            public GameObject m_prefab;
            [Header("Next State")]
            public Vector2 m_nextStateOffset;
            public NextStateCheckPoints[] m_nextStateChecks;
            public Unlockable[] m_nextStateRequiredUnlockables;
        }

        [Serializable]
        public class BlockTypeSetup
        {
            public BlockType m_type;
            public BlockSetupLevels[] m_levels;
        }

        /// <summary>
        /// Dictionary key; the default struct equality compares both fields, so the same type at
        /// another level is a different key.
        /// </summary>
        struct BlockOverrideKey
        {          
            public BlockType m_type;
            public int m_level;
        }

        [SerializeField]
        private BlocksSetup m_parentSetup;
        [SerializeField]
        private BlockTypeSetup[] m_blockSetup;

        /// <summary>
        /// Returns the first local entry with this type, else the parent's answer; null at the end
        /// of the parent chain.
        /// </summary>
        public BlockTypeSetup GetBlockTypeSetup(BlockType bt)
        {
            foreach (BlockTypeSetup setup in m_blockSetup)
            {
                if (setup.m_type == bt)
                    return setup;
            }

            return m_parentSetup != null ? m_parentSetup.GetBlockTypeSetup(bt) : null;
        }

        /// <summary>
        /// Level is a zero-based index into m_levels and must not be negative. If a local entry
        /// matches but has too few levels, null is returned without asking the parent: with 3
        /// levels, level 3 gives null.
        /// </summary>
        public BlockSetupLevels GetBlockSetupLevels(BlockType bt, int level)
        {
            for (int i = 0; i < m_blockSetup.Length; i++)
            {
                if (m_blockSetup[i].m_type == bt)
                {
                    if (m_blockSetup[i].m_levels.Length > level)
                        return m_blockSetup[i].m_levels[level];
                    return null;
                }
            }

            return m_parentSetup != null ? m_parentSetup.GetBlockSetupLevels(bt, level) : null;
        }

        /// <summary>
        /// Same lookup rules as GetBlockSetupLevels, returning only the level's prefab.
        /// </summary>
        public GameObject GetBlockPrefab(BlockType bt, int level)
        {
            for (int i = 0; i < m_blockSetup.Length; i++)
            {
                if (m_blockSetup[i].m_type == bt)
                {
                    if (m_blockSetup[i].m_levels.Length > level)
                        return m_blockSetup[i].m_levels[level].m_prefab;
                    return null;
                }
            }

            return m_parentSetup != null ? m_parentSetup.GetBlockPrefab(bt, level) : null;
        }

        /// <summary>
        /// True only when a level above the given one exists: with 3 levels, level 1 gives 3 &gt;
        /// 2, true; level 2 gives 3 &gt; 3, false.
        /// </summary>
        public bool CanUpgrade(BlockType bt, int level)
        {
            for (int i = 0; i < m_blockSetup.Length; i++)
            {
                if (m_blockSetup[i].m_type == bt)
                    return m_blockSetup[i].m_levels.Length > level + 1;
            }

            return m_parentSetup != null ? m_parentSetup.CanUpgrade(bt, level) : false;
        }

        void ResetBlocksOverride()
        {
            // Replaces the dictionary, dropping every override added so far.
            m_blocksOverrideDictionary = new Dictionary<BlockOverrideKey, GameObject>();
        }

        public void AddBlockOverride(BlockType type, int level, GameObject go)
        {
            BlockOverrideKey key;
            key.m_level = level;
            key.m_type = type;

            // The first override for a type and level wins; later adds for the same key are
            // ignored rather than throwing.
            if (m_blocksOverrideDictionary.ContainsKey(key))
                return;

            m_blocksOverrideDictionary.Add(key, go);
        }

        /// <summary>
        /// Returns null when no override was added for this exact type and level.
        /// </summary>
        public GameObject GetOverridedBlock(BlockType type, int level)
        {
            BlockOverrideKey key;
            key.m_level = level;
            key.m_type = type;

            GameObject result = null;
            if (m_blocksOverrideDictionary.TryGetValue(key, out result))
                return result;

            return null;
        }


        /// <summary>
        /// Overrides added at run time; not serialized, so each instance starts empty.
        /// </summary>
        Dictionary<BlockOverrideKey, GameObject> m_blocksOverrideDictionary = new Dictionary<BlockOverrideKey, GameObject>();
    }
}
