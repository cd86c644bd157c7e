/*
 * Command holding one device component; a null component throws ArgumentNullException at
 * construction.
 */
using AgentModel;
using System;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddDevice : AggregateCommand
{
    public DeviceComponent Component { get; }

    public AddDevice(DeviceComponent component)
    {
        Component = component ?? throw new ArgumentNullException(nameof(component));
    }
}
