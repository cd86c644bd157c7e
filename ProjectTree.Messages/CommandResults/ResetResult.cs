// ProjectTree message contract: the result of ResetCommand.
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class ResetResult : Message
{
    public ResetResult(bool isFailure)
    {
        IsFailure = isFailure;
    }

    public bool IsFailure { get; }
}
