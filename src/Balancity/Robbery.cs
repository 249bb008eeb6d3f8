using System;
using UnityEngine;

namespace Balancity {
    /// <summary>
    /// A robbery also tracks the robbed citizen, whose position is saved along with the criminal's.
    /// </summary>
    public class Robbery : ChopperTarget {
        [NonSerialized]
        public GameObject m_citizen;


        protected void Start()
        {
            m_type = Type.Robbery;
        }

        /// <summary>
        /// Only leaves the manager list; unlike a riot, nothing is spawned when it goes away.
        /// </summary>
        protected void OnDestroy()
        {
            if (MonoSingleton<RobberyManager>.Instance != null) {
                MonoSingleton<RobberyManager>.Instance.UnregisterRobbery(this);
            }
        }

        [Serializable]
        public class SavingData
        {
            public float m_criminalPosX;
            public float m_criminalPosY;
            public float m_citizenPosX;
            public float m_citizenPosY;
        }

        public void Save(SavingData robberyData)
        {
            // Needs m_citizen to be set before saving.
            var p = transform.position;
            var p2 = m_citizen.transform.position;
            robberyData.m_criminalPosX = p.x;
            robberyData.m_criminalPosY = p.y;
            robberyData.m_citizenPosX = p2.x;
            robberyData.m_citizenPosY = p2.y;
        }

        public void Load(SavingData robberyData)
        {
        }
    }
}
