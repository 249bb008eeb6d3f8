using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// A station's helicopter: flies to the target ChopperManager gives it and finishes it.
    /// </summary>
    public class Chopper : MonoBehaviour
    {
        public void Init(BasicStation owner)
        {
            throw new System.NotImplementedException();
        }

        public ChopperSaveData Save()
        {
            throw new System.NotImplementedException();
        }

        public void Load(ChopperSaveData data)
        {
            throw new System.NotImplementedException();
        }
    }
}
