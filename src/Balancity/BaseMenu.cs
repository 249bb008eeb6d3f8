/*
 * Declares an empty MonoBehaviour component with no members of its own.
 */
using UnityEngine;

namespace Balancity
{
public class BaseMenu : MonoBehaviour {
}
}
