/*
 * Domain event carrying the renamed component as one NewProjectComponentSnapshot, set once in the
 * constructor.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal class ComponentRenamed : DomainEvent
    {
        internal NewProjectComponentSnapshot ChangedComponent { get; }

        internal ComponentRenamed(NewProjectComponentSnapshot changedComponent)
        {
            ChangedComponent = changedComponent;
        }
    }
}
