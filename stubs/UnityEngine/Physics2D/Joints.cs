// Stand-in for the Unity engine's Joint2D (the base of the 2D joints) and PointEffector2D
// (with its base Effector2D). They hold their values; no force is applied.
namespace UnityEngine
{
    public class Joint2D : Behaviour
    {
    }

    public class Effector2D : Behaviour
    {
    }

    public class PointEffector2D : Effector2D
    {
        public float forceMagnitude { get; set; }
    }
}
