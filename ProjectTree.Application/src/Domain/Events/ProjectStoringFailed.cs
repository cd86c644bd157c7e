/*
 * Domain event with no data, signalling only that storing the project failed.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal class ProjectStoringFailed : DomainEvent
    {
        public ProjectStoringFailed()
        {

        }
    }
}
