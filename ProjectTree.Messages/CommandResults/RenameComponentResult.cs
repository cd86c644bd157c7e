// ProjectTree message contract: the result of RenameComponentCommand.
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class RenameComponentResult : Message
{
    private RenameComponentResult(bool isFailure)
    {
        IsFailure = isFailure;
    }

    public bool IsFailure { get; }

    /// <summary>
    /// With the constructor private, AsSuccess and AsFailure are the only ways to build this
    /// result, and they differ only in IsFailure.
    /// </summary>
    public static RenameComponentResult AsSuccess() => new(false);

    public static RenameComponentResult AsFailure() => new(true);
}
