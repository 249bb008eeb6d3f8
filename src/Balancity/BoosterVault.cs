/*
 * Holds the booster assets and finds them by asset name, reached through a lazily found singleton.
 * GetNewBoosterId, called from BoosterBase.ValidateBoosterId, derives ids from asset names, and
 * GetBoosterById also matches on the asset name rather than on m_boosterId.
 */
using System;
using UnityEngine;

namespace Balancity
{
    // This class is a vault where all the boosters can be stored and easily accessed
    [CreateAssetMenu(fileName = "ScriptableData/Boosters/NewVault", menuName = "BalancityBoosters/BoosterValut")]
    public class BoosterVault : ScriptableObject
    {
        static bool s_loaded = false;  //Needed for Editor: this tells this instance are we are reloading or coming for the first time

        // Singleton Instance
        static BoosterVault s_instance = null;
        public static BoosterVault Instance
        {
            get
            {
                if (s_instance == null)
                {
                    if (!s_loaded)
                    {
                        // First lookup only: load every asset under this resources folder so
                        // FindObjectsOfTypeAll can see the vault; later lookups only search
                        // objects already loaded, and s_instance stays null if none is found.
                        Resources.LoadAll("ScriptableData/Boosters");
                        BoosterVault[] ar = Resources.FindObjectsOfTypeAll<BoosterVault>();
                        // With several vaults loaded, the first one returned is used.
                        if (ar.Length > 0) { s_instance = ar[0]; }
                        s_loaded = true;
                    }
                    else
                    {
                        BoosterVault[] ar = Resources.FindObjectsOfTypeAll<BoosterVault>();
                        if (ar.Length > 0) { s_instance = ar[0]; }
                    }
                }

                return s_instance;
            }
        }


        // Boosters
        public BoosterBase[] m_boosts;
        public int m_maxBoosts;

        public string GetNewBoosterId(BoosterBase bb)
        {
            string newId = bb.name;

            if (newId == null || newId.Length < 1)
            {
                newId = "NewBooster";
            }

            for (int i = 0; i < m_boosts.Length; ++i)
            {
                if (m_boosts[i] != null && m_boosts[i].name != null && m_boosts[i].name.Equals(newId))
                {
                    // A name clash with any listed booster appends a random suffix, e.g. "Speed"
                    // becomes "Speed_4821"; the loop stops at the first clash.
                    newId = newId + "_" + UnityEngine.Random.Range(1, 200000);
                    break;
                }
            }

            return newId;
        }

        public BoosterBase GetBoosterById(string bid)
        {
            for (int i = 0; i < m_boosts.Length; ++i)
            {
                if (m_boosts[i] != null && m_boosts[i].name != null && m_boosts[i].name.Equals(bid))
                {
                    return m_boosts[i];
                }
            }

            return null;
        }
    }
}
