/*
 * Declares an empty public class that holds no members or state.
 */
namespace ProjectTree.Application;

public class NamespaceIdentificators
{
}
