/*
 * Public, serializable exception for component file-name errors, with both a parameterless
 * constructor and a message constructor.
 */
namespace ProjectTree.Application.Domain.Exceptions
{
    using System;

    [Serializable]
    public class ComponentFileNamesException : Exception
    {
        public ComponentFileNamesException()
        {
        }

        public ComponentFileNamesException(string message)
            : base(message)
        {
        }
    }
}
