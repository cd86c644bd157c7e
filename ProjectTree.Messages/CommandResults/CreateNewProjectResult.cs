// ProjectTree message contract: the result of CreateNewProjectCommand.
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class CreateNewProjectResult : Message
{
    // The parameter is named like the property because callers pass it as a named argument (IsFailure: …).
    public CreateNewProjectResult(bool IsFailure)
    {
        this.IsFailure = IsFailure;
    }

    public bool IsFailure { get; }
}
