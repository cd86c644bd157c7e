// Contract of the IDE's ExtensionsBridge module (the bridge to the library manager and the extension editors), written as a stand-in because the module's own assembly can't be had.
using System.Collections.Immutable;

namespace ExtensionsBridge.Messages.CommandResults;

public sealed class InitializeLibraryManagerResult
{
    public InitializeLibraryManagerResult(CommandResultStatus status) => Status = status;

    public CommandResultStatus Status { get; }
}

/// <summary>The extension's answer to RenameComponentCommand: the paths of the component's renamed files.</summary>
public sealed class RenameComponentResult
{
    private RenameComponentResult(bool isFailure, ImmutableArray<string> filePaths)
    {
        IsFailure = isFailure;
        FilePaths = filePaths;
    }

    public bool IsFailure { get; }
    public ImmutableArray<string> FilePaths { get; }

    public static RenameComponentResult AsSuccess(ImmutableArray<string> filePaths) => new(false, filePaths);
    public static RenameComponentResult AsFailure() => new(true, ImmutableArray<string>.Empty);
}

public sealed class RollbackComponentChangesResult
{
    private RollbackComponentChangesResult(bool isFailure) => IsFailure = isFailure;

    public bool IsFailure { get; }

    public static RollbackComponentChangesResult AsSuccess() => new(false);
    public static RollbackComponentChangesResult AsFailure() => new(true);
}
