/*
 * Domain event pairing a function block snapshot with the exception that marks it invalid; both
 * are set once in the constructor.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal class InvalidFunctionBlockAdded : DomainEvent
    {
        internal FunctionBlockComponentSnapshot FunctionBlock { get; }

        internal Exception Error { get; }

        public InvalidFunctionBlockAdded(
            FunctionBlockComponentSnapshot functionBlock,
            Exception error)
        {
            Error = error;
            FunctionBlock = functionBlock;
        }
    }
}
