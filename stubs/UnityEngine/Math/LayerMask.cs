// Stand-in for the Unity engine's LayerMask (only the members the game calls).
namespace UnityEngine
{
    // A 32-bit mask with one bit per layer.
    public struct LayerMask
    {
        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
    }
}
