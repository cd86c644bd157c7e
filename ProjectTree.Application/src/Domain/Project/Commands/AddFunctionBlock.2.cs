/*
 * Command pairing a device component id with the function block component to add; both values are
 * stored as given, with no null or empty-id checks.
 */
using AgentModel;
using System;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddFunctionBlock : AggregateCommand
{
    internal  Guid DeviceComponentUId { get; }
    internal  FunctionBlockComponent AddingComponent { get; }

    public AddFunctionBlock(Guid deviceComponentUId, FunctionBlockComponent addingComponent)
    { 
        DeviceComponentUId = deviceComponentUId;
        AddingComponent = addingComponent;
    }
}
