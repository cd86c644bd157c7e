/*
 * Asks the device target repository to store a new target aggregate, with an optional domain event
 * handler that defaults to null.
 */
using AgentModel;
using ProjectTree.Application.Domain.DeviceTarget;

namespace ProjectTree.Application.Messages.DeviceTargetRepository;

internal sealed class CreateTarget(DeviceTarget aggregate, DomainEventHandler? handler = null)
{
    internal DeviceTarget Aggregate { get; } = aggregate;
    internal DomainEventHandler? Handler { get; } = handler;
}
