using System;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Vector3 in a form BinaryFormatter can store; the fields are part of the save format.
    /// </summary>
    [Serializable]
    public struct V3Serializable
    {
        public float x;
        public float y;
        public float z;

        public void Set(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public Vector3 Get()
        {
            return new Vector3(x, y, z);
        }
    }
}
