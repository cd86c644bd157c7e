/*
 * Domain event that pairs a function block component with the Exception recorded for it; both are
 * fixed at construction and read-only.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using ProjectTree.Application.Domain.Project;
    using System;

    internal class InvalidFunctionBlockAdded : DomainEvent
    {
        public InvalidFunctionBlockAdded(
            FunctionBlockComponent functionBlock,
            Exception error)
        {
            Error = error;
            FunctionBlock = functionBlock;
        }

        internal FunctionBlockComponent FunctionBlock { get; }
        internal Exception Error { get; }
    }
}
