/*
 * Domain event whose only data is the snapshot of the program component that was added.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using ProjectTree.Application.Domain.Project;

    internal class ProgramAdded : DomainEvent
    {
        public ProgramAdded(
            ProgramComponentSnapshot program)
        {
            Program = program;
        }

        internal ProgramComponentSnapshot Program { get; }
    }
}
