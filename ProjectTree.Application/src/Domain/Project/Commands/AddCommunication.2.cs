/*
 * Immutable command holding a device component id and a communications component; the constructor
 * stores both without null or empty-id checks.
 */
using AgentModel;
using System;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddCommunication : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }
    internal CommunicationsComponent Component { get; }

    internal AddCommunication(Guid deviceComponentUId, CommunicationsComponent component)
    {
        DeviceComponentUId = deviceComponentUId;
        Component = component;
    }
} 
