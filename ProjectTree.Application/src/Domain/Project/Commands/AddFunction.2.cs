/*
 * Command pairing a device component id with the function component to add; both values are stored
 * as given, with no null or empty-id checks.
 */
using AgentModel;
using System;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddFunction : AggregateCommand
{
    internal  Guid DeviceComponentUId { get; }
    internal  FunctionComponent AddingComponent { get; }
    
    public AddFunction(Guid deviceComponentUId, FunctionComponent addingComponent)
    {
        DeviceComponentUId = deviceComponentUId;
        AddingComponent = addingComponent;
    }
}
