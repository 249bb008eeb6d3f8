// Stand-in for the Unity engine's Joint2D (the base of the 2D joints) and PointEffector2D
// (with its base Effector2D). They hold their values; no force is applied.
namespace UnityEngine
{
    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }

        public bool enableCollision { get; set; }

        public float breakForce { get; set; } = float.PositiveInfinity;

        public float breakTorque { get; set; } = float.PositiveInfinity;

        public Rigidbody2D attachedRigidbody
        {
            get { return GetComponent<Rigidbody2D>(); }
        }
    }

    public class Effector2D : Behaviour
    {
        public bool useColliderMask { get; set; }

        public int colliderMask { get; set; } = -1;
    }

    public class PointEffector2D : Effector2D
    {
        public float forceMagnitude { get; set; }

        public float forceVariation { get; set; }

        public float distanceScale { get; set; } = 1f;

        public float drag { get; set; }

        public float angularDrag { get; set; }
    }
}
