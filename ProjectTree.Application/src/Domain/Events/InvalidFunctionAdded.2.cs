/*
 * Domain event that pairs a function component with the Exception recorded for it; both are fixed
 * at construction.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using ProjectTree.Application.Domain.Project;
    using System;

    internal class InvalidFunctionAdded : DomainEvent
    {
        public InvalidFunctionAdded(
            FunctionComponent function,
            Exception error)
        {
            Error = error;
            Function = function;
        }

        internal FunctionComponent Function { get; }
        internal Exception Error { get; }
    }
}
