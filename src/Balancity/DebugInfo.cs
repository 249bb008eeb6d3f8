/*
 * Base for debug overlay objects; DestroyInfo destroys their game object.
 */
using UnityEngine;

namespace Balancity
{
    public class DebugInfo : MonoBehaviour
    {
        public void DestroyInfo()
        {
            if (gameObject != null)
                Destroy(gameObject);
        }
    }

}
