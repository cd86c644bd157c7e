// ProjectTree message contract: the command that asks the module to add a communication interface (TCP server or UART) to a communication component.
using MessageBus;

namespace ProjectTree.Messages.Commands;

public sealed class AddCommunicationInterfaceCommand : Command
{
    public AddCommunicationInterfaceCommand(Guid projectComponentUId, string targetComponentId, string instanceName, Guid deviceComponentUId, Guid communicationComponentUId)
    {
        ProjectComponentUId = projectComponentUId;
        TargetComponentId = targetComponentId;
        InstanceName = instanceName;
        DeviceComponentUId = deviceComponentUId;
        CommunicationComponentUId = communicationComponentUId;
    }

    public Guid ProjectComponentUId { get; }
    public string TargetComponentId { get; }
    public string InstanceName { get; }
    public Guid DeviceComponentUId { get; }
    public Guid CommunicationComponentUId { get; }
}
