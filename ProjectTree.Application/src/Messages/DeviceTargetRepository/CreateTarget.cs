/*
 * Asks for a new DeviceTarget aggregate to be stored, with an optional domain event handler that
 * defaults to null.
 */
using AgentModel;
using ProjectTree.Application.Domain.DeviceTarget;

namespace ProjectTree.Application.Messages.DeviceTargetRepository;

internal sealed class CreateTarget
{
    internal CreateTarget(DeviceTarget aggregate, DomainEventHandler handler = null)
    {
        Aggregate = aggregate;
        Handler = handler;
    }

    internal DeviceTarget Aggregate { get; }
    internal DomainEventHandler Handler { get; }
}
