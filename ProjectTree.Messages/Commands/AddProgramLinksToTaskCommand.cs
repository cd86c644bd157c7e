// ProjectTree message contract: the command that asks the module to link programs to a cyclic task at the given execution orders.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using System.Collections.Immutable;

namespace ProjectTree.Messages.Commands;

public sealed class AddProgramLinksToTaskCommand : Command
{
    public AddProgramLinksToTaskCommand(ReturnAddressHeader<AddProgramLinksToTaskResult> header, Guid taskComponentUId, ImmutableArray<int> programExecutionOrder, ImmutableArray<string> programInstanceNames)
    {
        Header = header;
        TaskComponentUId = taskComponentUId;
        ProgramExecutionOrder = programExecutionOrder;
        ProgramInstanceNames = programInstanceNames;
    }

    public ReturnAddressHeader<AddProgramLinksToTaskResult> Header { get; }
    public Guid TaskComponentUId { get; }
    public ImmutableArray<int> ProgramExecutionOrder { get; }
    public ImmutableArray<string> ProgramInstanceNames { get; }
}
