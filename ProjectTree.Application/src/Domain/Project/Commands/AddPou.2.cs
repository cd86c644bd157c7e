/*
 * Command pairing a device component id with a PouComponent; the internal constructor stores both
 * values without null or empty-id checks.
 */
using AgentModel;
using System;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddPou : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }
    internal PouComponent Component { get; }

    internal AddPou(Guid deviceComponentUId, PouComponent component)
    {
        DeviceComponentUId = deviceComponentUId;
        Component = component;
    }
} 
