/*
 * Public domain event pairing a component identifier with its new instance name; only this
 * assembly can create or read it, since its members are internal.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    public class ComponentInstanceNameChanged : DomainEvent
    {
        internal Guid ComponentUId { get; }
        internal string InstanceName { get; }

        internal ComponentInstanceNameChanged(Guid componentUId, string instanceName)
        {
            ComponentUId = componentUId;
            InstanceName = instanceName;
        }
    }
}
