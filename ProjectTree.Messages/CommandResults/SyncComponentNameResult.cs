// ProjectTree message contract: the result of SyncComponentNameCommand.
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class SyncComponentNameResult : Message
{
    /// <summary>
    /// The constructor is private, so AsSuccess and AsFailure are the only ways to make a result
    /// and set IsFailure.
    /// </summary>
    private SyncComponentNameResult(bool isFailure)
    {
        IsFailure = isFailure;
    }

    public bool IsFailure { get; }

    public static SyncComponentNameResult AsSuccess() => new(false);

    public static SyncComponentNameResult AsFailure() => new(true);
}
