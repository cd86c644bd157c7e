// Stands in for the maker's FunctionalProgramming library (not available): a namespace the project
// imports without using a type from it.
namespace FunctionalProgramming.Results
{
    internal static class NamespaceMarker { }
}
