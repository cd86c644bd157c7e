/*
 * Carries the inputs of one unlink run: the task component id and the program's execution order
 * and instance name. It also holds the channel that receives a RemoveComponentResult and the
 * header completed when the run ends.
 */
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Application.ApplicationLayer;
public readonly struct UnlinkProgramFromTaskContext
{
    public UnlinkProgramFromTaskContext(
        Guid taskComponentUId,
        int programExecutionOrder,
        string programInstanceName,
        IMessageChannel<RemoveComponentResult> returnChannel,
        CompletionHeader header)
    {
        TaskComponentUId = taskComponentUId;
        ProgramExecutionOrder = programExecutionOrder;
        ProgramInstanceName = programInstanceName;
        ReturnChannel = returnChannel;
        Header = header;
    }

    public Guid TaskComponentUId { get; }
    public int ProgramExecutionOrder { get; }
    public string ProgramInstanceName { get; }
    public IMessageChannel<RemoveComponentResult> ReturnChannel { get; }
    public CompletionHeader Header { get; }
}
