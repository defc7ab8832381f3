// Stand-in for Acr.Settings: the app imports the namespace and uses nothing from it.
namespace Acr.Settings
{
    internal static class NamespaceMarker
    {
    }
}
