/*
 * Domain event pairing a program snapshot with the exception that marks it invalid; both are set
 * once in the constructor.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal class InvalidProgramAdded : DomainEvent
    {
        internal ProgramComponentSnapshot Program { get; }

        internal Exception Error { get; }

        public InvalidProgramAdded(
            ProgramComponentSnapshot program,
            Exception error)
        {
            Error = error;
            Program = program;
        }
    }
}
