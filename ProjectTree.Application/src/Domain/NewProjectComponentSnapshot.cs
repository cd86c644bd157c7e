/*
 * Base class of all project-node snapshots. It fixes the unique id and instance name that every
 * node keeps and leaves CreateComponent to each subclass, which narrows the return type to its own
 * component.
 */
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.Domain;

public abstract class NewProjectComponentSnapshot : IComponentSnapshot<NewProjectComponent>
{
    public Guid UniqueId { get; }
    public abstract NewProjectComponent CreateComponent();

    public string InstanceName { get; }

    protected NewProjectComponentSnapshot(Guid uniqueId, string instanceName)
    {
        UniqueId = uniqueId;
        InstanceName = instanceName;
    }
}
