// ProjectTree message contract: the command that asks the module to build the open project.
using MessageBus;

namespace ProjectTree.Messages.Commands;

public sealed class BuildProjectCommand : Command
{
}
