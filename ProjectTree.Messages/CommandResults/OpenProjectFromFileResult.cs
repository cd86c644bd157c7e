// ProjectTree message contract: the result of OpenProjectFromFileCommand.
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class OpenProjectFromFileResult : Message
{
    private OpenProjectFromFileResult(bool isFailure, bool isRejected)
    {
        IsFailure = isFailure;
        IsRejected = isRejected;
    }

    /// <summary>True when no project was opened, whether the opening failed or was rejected.</summary>
    public bool IsFailure { get; }

    /// <summary>True when the module refused to open the file; the reason has already been shown to the user.</summary>
    public bool IsRejected { get; }

    public static OpenProjectFromFileResult AsSuccess() => new(false, false);

    public static OpenProjectFromFileResult AsFailure() => new(true, false);

    public static OpenProjectFromFileResult AsRejected() => new(true, true);
}
