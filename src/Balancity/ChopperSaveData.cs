using System;

namespace Balancity
{
    /// <summary>
    /// Saved state of one station's helicopter; baseID is the BlockID of its station.
    /// </summary>
    [Serializable]
    public class ChopperSaveData
    {
        public int baseID;
        public float posX;
        public float posY;
        public float rotation;
        public int state;
        public float targetPosX;
        public float targetPosY;
    }
}
