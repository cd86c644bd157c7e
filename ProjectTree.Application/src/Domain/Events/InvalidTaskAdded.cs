/*
 * Domain event pairing a task snapshot with its exception; the task snapshot is exposed through a
 * property named Program.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal class InvalidTaskAdded : DomainEvent
    {
        internal TaskComponentSnapshot Program { get; }

        internal Exception Error { get; }

        public InvalidTaskAdded(
            TaskComponentSnapshot program,
            Exception error)
        {
            Error = error;
            Program = program;
        }
    }
}
