/*
 * Holds the effect and sprite objects that PwrpHeavy replays when it removes a chain.
 */
using UnityEngine;

namespace Balancity
{
    public class PwrpHeavyChain : MonoBehaviour
    {
        // public:

        public GameObject m_vfxObject;
        public GameObject m_chainSprite;
    }
}
