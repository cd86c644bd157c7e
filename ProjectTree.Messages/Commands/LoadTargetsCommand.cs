// ProjectTree message contract: the command that asks the module to load the device targets it ships.
using MessageBus;

namespace ProjectTree.Messages.Commands;

public sealed class LoadTargetsCommand : Command
{
}
