// ProjectTree message contract: the result of ChangeFileNameByComponentNameCommand.
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class ChangeFileNameByComponentNameResult : Message
{
    /// <summary>
    /// Private, so callers get a result only through AsSuccess or AsFailure.
    /// </summary>
    private ChangeFileNameByComponentNameResult(bool isFailure)
    {
        IsFailure = isFailure;
    }

    /// <summary>
    /// Set once by the constructor and read-only afterwards: false for AsSuccess, true for
    /// AsFailure.
    /// </summary>
    public bool IsFailure { get; }

    public static ChangeFileNameByComponentNameResult AsSuccess() => new(false);

    public static ChangeFileNameByComponentNameResult AsFailure() => new(true);
}
