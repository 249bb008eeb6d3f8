// Stand-in for engine namespaces the game imports but uses nothing from.
namespace UnityEngine.Assertions
{
    internal static class Unused
    {
    }
}

namespace UnityEngine.Serialization
{
    internal static class Unused
    {
    }
}
