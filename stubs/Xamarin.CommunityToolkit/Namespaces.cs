// Stand-in for Xamarin.CommunityToolkit: the ObjectModel and Extensions namespaces, which the app imports but calls nothing from.
namespace Xamarin.CommunityToolkit.ObjectModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class NamespaceMarker
    {
    }
}
