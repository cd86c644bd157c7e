// ProjectTree message contract: the command that asks the module to switch the open project to online mode.
using MessageBus;

namespace ProjectTree.Messages.Commands;

public sealed class EnableOnlineModeCommand : Command
{
}
