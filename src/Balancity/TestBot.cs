using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Automated player added by MainLoop.StartTestBot: drives GameInput's test input to place
    /// blocks over the platforms.
    /// </summary>
    public class TestBot : MonoBehaviour
    {
    }
}
