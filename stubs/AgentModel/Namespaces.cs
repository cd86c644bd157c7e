// Stands in for the maker's AgentModel library (not available): namespaces the project imports
// without using a type from them.
namespace AgentModel.Exceptions
{
    internal static class NamespaceMarker { }
}

namespace AgentModel.Serialization
{
    internal static class NamespaceMarker { }
}
