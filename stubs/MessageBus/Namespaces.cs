// Stands in for the maker's MessageBus library (not available): namespaces the project imports
// without using a type from them.
namespace MessageBus.Messages
{
    internal static class NamespaceMarker { }
}

namespace MessageBus.ExternalMessages
{
    internal static class NamespaceMarker { }
}
