using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// A station's helicopter: waits over its station, flies to the target ChopperManager sends it
    /// to, ends it on arrival and flies back.
    /// </summary>
    public class Chopper : MonoBehaviour
    {
        public enum State { Idle, Flying, Returning }

        // Where the chopper waits over its station, as BasicStation spawns it.
        private static readonly Vector3 kBaseOffset = new Vector3(0.0f, 2.0f);

        public float m_speed = 8.0f;

        private BasicStation m_owner;
        private ChopperTarget m_target;
        private State m_state;
        // Where a chopper loaded on its way looks its target up, once the level has loaded it.
        private Vector2? m_loadedTargetPos;

        private Vector3 BasePosition
        {
            get { return m_owner.transform.position + kBaseOffset; }
        }

        public void Init(BasicStation owner)
        {
            m_owner = owner;
            m_state = State.Idle;
        }

        /// <summary>
        /// A chopper already on its way to another target turns to this one.
        /// </summary>
        public void SendTo(ChopperTarget target)
        {
            m_target = target;
            m_state = State.Flying;
        }

        protected void Update()
        {
            switch (m_state)
            {
                case State.Idle:
                    transform.position = BasePosition;
                    break;
                case State.Flying:
                    if (m_loadedTargetPos.HasValue)
                    {
                        FindLoadedTarget(m_loadedTargetPos.Value);
                        m_loadedTargetPos = null;
                    }
                    // A target gone meanwhile (burnt out, or ended by another chopper) sends it
                    // back.
                    if (m_target == null)
                    {
                        m_state = State.Returning;
                    }
                    else if (FlyTo(m_target.transform.position))
                    {
                        m_target.DestroyTarget();
                        m_target = null;
                        m_state = State.Returning;
                    }
                    break;
                case State.Returning:
                    if (FlyTo(BasePosition))
                    {
                        m_state = State.Idle;
                    }
                    break;
            }
        }

        // Moves toward the point at the chopper's speed; true once there.
        private bool FlyTo(Vector3 point)
        {
            transform.position = Vector3.MoveTowards(transform.position, point, m_speed * Time.deltaTime);
            return transform.position == point;
        }

        protected void OnDestroy()
        {
            if (m_owner != null)
            {
                m_owner.ChopperWasDestroyed();
            }
        }

        public ChopperSaveData Save()
        {
            ChopperSaveData data = new ChopperSaveData();
            data.baseID = m_owner.BlockID;
            data.posX = transform.position.x;
            data.posY = transform.position.y;
            data.rotation = transform.eulerAngles.z;
            data.state = (int)m_state;
            if (m_target != null)
            {
                data.targetPosX = m_target.transform.position.x;
                data.targetPosY = m_target.transform.position.y;
            }
            return data;
        }

        /// <summary>
        /// A chopper saved on its way finds its target again where it was at its first update, the
        /// level loading its targets after its choppers; without one it flies back.
        /// </summary>
        public void Load(ChopperSaveData data)
        {
            transform.position = new Vector3(data.posX, data.posY);
            transform.rotation = Quaternion.Euler(0.0f, 0.0f, data.rotation);
            m_state = (State)data.state;
            if (m_state == State.Flying)
            {
                m_loadedTargetPos = new Vector2(data.targetPosX, data.targetPosY);
            }
        }

        private void FindLoadedTarget(Vector2 position)
        {
            foreach (Collider2D collider in Physics2D.OverlapPointAll(position))
            {
                ChopperTarget target = collider.GetComponent<ChopperTarget>();
                if (target != null)
                {
                    m_target = target;
                }
            }
        }
    }
}
