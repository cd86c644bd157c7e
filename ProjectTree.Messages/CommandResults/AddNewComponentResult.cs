// ProjectTree message contract: the result of AddNewComponentCommand.
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class AddNewComponentResult : Message
{
    /// <summary>
    /// The constructor is private, so a result comes only from AsSuccess or AsFailure, and
    /// IsFailure is fixed when it is made.
    /// </summary>
    private AddNewComponentResult(bool isFailure)
    {
        IsFailure = isFailure;
    }

    public bool IsFailure { get; }

    public static AddNewComponentResult AsSuccess() => new(false);

    public static AddNewComponentResult AsFailure() => new(true);
}
