// Stand-in for the Rewired.UI, Rewired.PlatformSpecific and Rewired.Platforms.WindowsUWP namespaces (Rewired input
// plug-in): some files import them but use none of their types, so each holds only a private marker to exist.
namespace Rewired.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rewired.PlatformSpecific
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rewired.Platforms.WindowsUWP
{
    internal static class NamespaceMarker
    {
    }
}
