/*
 * Internal serializable exception that can only be created with a message.
 */
namespace ProjectTree.Application.Domain.Exceptions
{
    using System;

    [Serializable]
    internal class ComponentNameIntersectionException : Exception
    {
        internal ComponentNameIntersectionException(string message)
            : base(message)
        {
        }
    }
}
