/*
 * Public exception for component file-name errors; it adds nothing beyond Exception's two
 * constructors.
 */
namespace ProjectTree.Application.Domain.Exceptions
{
    public class ComponentFileNamesException : Exception
    {
        public ComponentFileNamesException() { }

        public ComponentFileNamesException(string message) : base(message) { }
    }
}
