// ProjectTree message contract: the command that asks the module to build the open project and write it to the device.
using MessageBus;

namespace ProjectTree.Messages.Commands;

public sealed class WriteProjectToDeviceCommand : Command
{
}
