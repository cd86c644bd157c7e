/*
 * Declares a public class with no members in the application namespace.
 */
namespace ProjectTree.Application;

public class NamespaceIdentificators
{
    
}
