// ProjectTree message contract: the result of AddProgramLinksToTaskCommand.
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class AddProgramLinksToTaskResult : Message
{
    public AddProgramLinksToTaskResult(bool isFailure)
    {
        IsFailure = isFailure;
    }

    public bool IsFailure { get; }
}
