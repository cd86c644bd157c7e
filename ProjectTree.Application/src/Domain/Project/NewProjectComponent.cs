/*
 * Base of every project tree unit: an entity identified by a Guid, with an instance name that only
 * subclasses may change and an abstract snapshot factory.
 */
using System;
using AgentModel;

namespace ProjectTree.Application.Domain.Project;

public abstract class NewProjectComponent : Entity<Guid>, IComponent<NewProjectComponentSnapshot>
{
    public override Guid UniqueId { get; }
    public abstract NewProjectComponentSnapshot CreateSnapshot();
    protected internal string InstanceName { get; protected set; }

    protected NewProjectComponent(Guid uniqueId, string instanceName)
    {
        UniqueId = uniqueId;
        InstanceName = instanceName;
    }
}
