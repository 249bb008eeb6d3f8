using System;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// A citizen thrown off a block, waiting for the hospital helicopter.
    /// </summary>
    public class FallenCitizen : ChopperTarget
    {
        /// <summary>
        /// Thrown spinning, by a random torque of the manager's range.
        /// </summary>
        protected void Start()
        {
            m_type = Type.FallenCitizen;
            Vector2 torque = MonoSingleton<FallenCitizenManager>.Instance.m_citizenTorqueRange;
            GetComponentInParent<Rigidbody2D>().AddTorque(UnityEngine.Random.Range(torque.x, torque.y));
        }

        /// <summary>
        /// Each citizen rescued adds one step to the citizen savior achievement.
        /// </summary>
        protected override void OnTargetDestroyed()
        {
            base.OnTargetDestroyed();

            MonoSingleton<ProgressionManager>.Instance.IncreaseAchievement(MonoSingleton<FallenCitizenManager>.Instance.m_citizenSaviorAchievement, 1);
        }

        /// <summary>
        /// Leaves the manager's list whether rescued or removed, which clears the health alert
        /// with the last one.
        /// </summary>
        protected void OnDestroy()
        {
            if (MonoSingleton<FallenCitizenManager>.HasInstance())
            {
                MonoSingleton<FallenCitizenManager>.Instance.UnregisterFallenCitizen(this);
            }
        }
        [Serializable]
        public class SavingData
        {
            public float m_posX;
            public float m_posY;
            public float m_rotZ;
            public float m_velX;
            public float m_velY;
        }

        /// <summary>
        /// Position, z rotation and body velocity.
        /// </summary>
        public void Save(SavingData data)
        {
            data.m_posX = transform.position.x;
            data.m_posY = transform.position.y;
            data.m_rotZ = transform.eulerAngles.z;
            Vector2 velocity = GetComponentInParent<Rigidbody2D>().velocity;
            data.m_velX = velocity.x;
            data.m_velY = velocity.y;
        }

        /// <summary>
        /// The manager's spawn has already placed the citizen as saved.
        /// </summary>
        public void Load(SavingData data)
        {
        }
    }
}
