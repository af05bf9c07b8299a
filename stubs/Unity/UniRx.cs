// Stand-in for UniRx, the reactive extensions for Unity (not served by NuGet). The game imports
// UniRx and UniRx.Triggers and calls none of their members, so only the namespaces are here.
namespace UniRx
{
    internal static class Namespace { }
}

namespace UniRx.Triggers
{
    internal static class Namespace { }
}
