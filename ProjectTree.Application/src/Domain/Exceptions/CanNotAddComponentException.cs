/*
 * Exception raised when a component cannot be added; both constructors only pass through to
 * Exception.
 */
namespace ProjectTree.Application.Domain.Exceptions
{
    internal sealed class CanNotAddComponentException : Exception
    {
        internal CanNotAddComponentException()
        {

        }

        internal CanNotAddComponentException(string message) : base(message)
        {

        }
    }
}
