// ProjectTree message contract: the result of SaveProjectCommand.
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class SaveProjectResult : Message
{
    public SaveProjectResult(bool isFailure)
    {
        IsFailure = isFailure;
    }

    public bool IsFailure { get; }
}
