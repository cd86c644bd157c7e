/*
 * Carries a function component to add under the device identified by DeviceComponentUId. Neither
 * value is checked on construction.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddFunction : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }

    internal FunctionComponent AddingComponent { get; }

    public AddFunction(Guid deviceComponentUId, FunctionComponent addingComponent)
    {
        DeviceComponentUId = deviceComponentUId;
        AddingComponent = addingComponent;
    }
}
