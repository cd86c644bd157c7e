/*
 * Carries a function block component to add under the device identified by DeviceComponentUId.
 * Neither value is checked on construction.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddFunctionBlock : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }

    internal FunctionBlockComponent AddingComponent { get; }

    public AddFunctionBlock(Guid deviceComponentUId, FunctionBlockComponent addingComponent)
    {
        DeviceComponentUId = deviceComponentUId;
        AddingComponent = addingComponent;
    }
}
