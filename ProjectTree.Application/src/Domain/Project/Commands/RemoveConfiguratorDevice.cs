/*
 * Names the configurator device component to remove by its UId alone.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class RemoveConfiguratorDevice : AggregateCommand
{
    internal Guid ComponentUId { get; }

    public RemoveConfiguratorDevice(Guid componentUId)
    {
        ComponentUId = componentUId;
    }
}
