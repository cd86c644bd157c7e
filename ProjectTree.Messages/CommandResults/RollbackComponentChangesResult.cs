// ProjectTree message contract: the result of RollbackComponentChangesCommand.
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class RollbackComponentChangesResult : Message
{
    /// <summary>
    /// Private, so a result is made only by AsSuccess or AsFailure, each passing a fixed flag.
    /// </summary>
    private RollbackComponentChangesResult(bool isFailure)
    {
        IsFailure = isFailure;
    }

    /// <summary>
    /// Read-only after construction: AsSuccess gives false and AsFailure gives true.
    /// </summary>
    public bool IsFailure { get; }

    public static RollbackComponentChangesResult AsSuccess() => new(false);

    public static RollbackComponentChangesResult AsFailure() => new(true);
}
