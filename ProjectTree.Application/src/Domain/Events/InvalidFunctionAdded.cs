/*
 * Domain event pairing a function snapshot with the exception that marks it invalid; both are set
 * once in the constructor.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal class InvalidFunctionAdded : DomainEvent
    {
        internal FunctionComponentSnapshot Function { get; }

        internal Exception Error { get; }

        public InvalidFunctionAdded(
            FunctionComponentSnapshot function,
            Exception error)
        {
            Error = error;
            Function = function;
        }
    }
}
