// ProjectTree message contract: the command that asks the module to unlink a program from a cyclic task.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public sealed class RemoveProgramLinkFromTaskCommand : Command
{
    public RemoveProgramLinkFromTaskCommand(ReturnAddressHeader<RemoveComponentResult> header, Guid taskComponentUId, int programExecutionOrder, string programName)
    {
        Header = header;
        TaskComponentUId = taskComponentUId;
        ProgramExecutionOrder = programExecutionOrder;
        ProgramName = programName;
    }

    public ReturnAddressHeader<RemoveComponentResult> Header { get; }
    public Guid TaskComponentUId { get; }
    public int ProgramExecutionOrder { get; }
    public string ProgramName { get; }
}
