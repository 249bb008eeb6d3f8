// Stand-in for the Unity engine's LayerMask (only the members the game calls, plus the name lookups).
namespace UnityEngine
{
    // A 32-bit mask with one bit per layer.
    public struct LayerMask
    {
        private int m_Mask;

        // Fixed layer table: Unity's built-in layers. The game names no user layers (8 and up)
        // in code, so those slots are empty.
        private static readonly string[] s_LayerNames = BuildLayerNames();

        private static string[] BuildLayerNames()
        {
            string[] names = new string[32];
            for (int i = 0; i < names.Length; i++) names[i] = "";
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        // The layer index for a name, or -1 when no layer has that name.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < s_LayerNames.Length; i++)
                if (s_LayerNames[i] == layerName) return i;
            return -1;
        }

        // The layer's name, or "" for an unnamed or out-of-range layer.
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= s_LayerNames.Length) return "";
            return s_LayerNames[layer];
        }

        // A mask with the bits of all the named layers; unknown names are skipped.
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) return 0;
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
