/*
 * Internal exception for clashing component names; it can only be created with a message.
 */
namespace ProjectTree.Application.Domain.Exceptions
{
    internal class ComponentNameIntersectionException : Exception
    {
        internal ComponentNameIntersectionException(string message) : base(message)
        {

        }
    }
}
