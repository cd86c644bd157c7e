// ProjectTree message contract: the result of the remove commands (POU, task, configurator device, communication component, program link).
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class RemoveComponentResult : Message
{
    public RemoveComponentResult(bool isFailure)
    {
        IsFailure = isFailure;
    }

    public bool IsFailure { get; }
}
