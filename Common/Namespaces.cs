// Namespaces that the add-in imports but takes no type from. A namespace exists in a referenced
// assembly only through a type, so each holds an internal marker.

namespace Lorvolin.CA.OutlookIntegrationCommon.Control
{
    internal static class NamespaceMarker
    {
    }
}

namespace Lorvolin.CA.OutlookIntegrationCommon.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Lorvolin.CA.OutlookIntegrationCommon.Features.Call
{
    internal static class NamespaceMarker
    {
    }
}
