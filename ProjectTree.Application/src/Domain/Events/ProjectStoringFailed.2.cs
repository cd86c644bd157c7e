/*
 * Domain event with no data, signalling only that storing the project failed.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;

    internal class ProjectStoringFailed : DomainEvent
    {
        public ProjectStoringFailed()
        {

        }
    }
}
