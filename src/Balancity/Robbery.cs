/*
 * A robbery target that links the criminal object to a citizen GameObject. It saves both positions
 * and removes itself from RobberyManager when destroyed.
 */
using System;
using UnityEngine;

namespace Balancity {
    public class Robbery : ChopperTarget {
        [NonSerialized]
        public GameObject m_citizen;


        protected void Start()
        {
            m_type = Type.Robbery;
        }

        protected void OnDestroy()
        {
            // Unregisters only when a manager instance exists.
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
            // The criminal's position is this object's own transform.
            var criminalPos = transform.position;
            var citizenPos = m_citizen.transform.position;
            robberyData.m_criminalPosX = criminalPos.x;
            robberyData.m_criminalPosY = criminalPos.y;
            robberyData.m_citizenPosX = citizenPos.x;
            robberyData.m_citizenPosY = citizenPos.y;
        }

        public void Load(SavingData robberyData)
        {
        }
    }
}
