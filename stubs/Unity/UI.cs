// Stand-in for UnityEngine.UI: the game imports the namespace without using its types.
namespace UnityEngine.UI
{
    internal static class Namespace { }
}
