/*
 * Carries a configurator device component to add. It names no parent device and stores the
 * component unchecked.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddConfiguratorDevice : AggregateCommand
{
    internal ConfiguratorDeviceComponent AddingComponent { get; }

    internal AddConfiguratorDevice(ConfiguratorDeviceComponent addingComponent)
    {
        AddingComponent = addingComponent;
    }
}
