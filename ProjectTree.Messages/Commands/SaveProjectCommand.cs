// ProjectTree message contract: the command that asks the module to save the open project.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public sealed class SaveProjectCommand : Command
{
    public SaveProjectCommand(ReturnAddressHeader<SaveProjectResult> header)
    {
        Header = header;
    }

    public ReturnAddressHeader<SaveProjectResult> Header { get; }
}
