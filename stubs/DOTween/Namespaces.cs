// Stand-in for the DOTween namespaces DG.Tweening.Plugins.Options and DG.Tweening.Plugins.Core.PathCore:
// src files import them with using directives but name none of their types.
namespace DG.Tweening.Plugins.Options
{
    internal static class OptionsNamespace
    {
    }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    internal static class PathCoreNamespace
    {
    }
}
