// ProjectTree message contract: the command that asks the module to clear its project store.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public sealed class ResetCommand : Command
{
    public ResetCommand(ReturnAddressHeader<ResetResult> header)
    {
        Header = header;
    }

    public ReturnAddressHeader<ResetResult> Header { get; }
}
