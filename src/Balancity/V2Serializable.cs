using System;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Vector2 in a form BinaryFormatter can store; the fields are part of the save format.
    /// </summary>
    [Serializable]
    public struct V2Serializable
    {
        public float x;
        public float y;

        public void Set(Vector2 v)
        {
            x = v.x;
            y = v.y;
        }

        public Vector2 Get()
        {
            return new Vector2(x, y);
        }
    }
}
