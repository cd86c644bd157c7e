// ProjectTree message contract: the result of ImportTagsCommand.
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class ImportTagsResult : Message
{
    private ImportTagsResult(bool isFailure)
    {
        IsFailure = isFailure;
    }

    /// <summary>
    /// False for results made by AsSuccess and true for those made by AsFailure; the private
    /// constructor leaves no other way to set it.
    /// </summary>
    public bool IsFailure { get; }

    public static ImportTagsResult AsSuccess() => new(false);

    public static ImportTagsResult AsFailure() => new(true);
}
