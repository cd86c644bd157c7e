/*
 * Stands in for the IDE's ExtensionsBridge module: the library manager and the bridge to the
 * extensions that edit components of their own (here the configurator, whose devices' URNs carry
 * Configurator.ExtensionNid). The library manager reads the package of the project folder: a
 * folder with a Fort.toml is a package (Success), a folder without one gives it nothing to do
 * (Skip), a missing folder fails. Rename and roll back go to the extension the command names.
 */
using ExtensionsBridge.Messages;
using ExtensionsBridge.Messages.CommandResults;
using ExtensionsBridge.Messages.Commands;

namespace Modules;

public sealed class Extensions : StandInEndPoint
{
    private readonly Configurator _configurator;

    public Extensions(Configurator configurator, TextWriter? log)
        : base("extensions", log, "ExtensionsBridge.Messages.Commands")
    {
        _configurator = configurator ?? throw new ArgumentNullException(nameof(configurator));
        Take<InitializeLibraryManagerCommand>(c => c.ResultChannel.Send(Answer(c,
            $"read the libraries of {c.ProjectDirectoryPath}", new InitializeLibraryManagerResult(CommandResultStatus.Failure),
            () => ReadLibraries(c.ProjectDirectoryPath))));
        Take<RenameComponentCommand>(c => c.ResultChannel.Send(Answer(c,
            $"rename {c.ComponentUId} of {c.ExtensionNid} to \"{c.NewName}\"", RenameComponentResult.AsFailure(), () => Rename(c))));
        Take<RollbackComponentChangesCommand>(c => c.ResultChannel.Send(Answer(c,
            $"roll back {c.ComponentUId} of {c.ExtensionNid}", RollbackComponentChangesResult.AsFailure(), () =>
                c.ExtensionNid.Equals(Configurator.ExtensionNid) && _configurator.Rollback(c.ComponentUId)
                    ? Done(RollbackComponentChangesResult.AsSuccess(), "as saved")
                    : Done(RollbackComponentChangesResult.AsFailure(), "no such component"))));
    }

    private static Outcome<InitializeLibraryManagerResult> ReadLibraries(string projectDirectoryPath)
    {
        if (!Directory.Exists(projectDirectoryPath))
            return Done(new InitializeLibraryManagerResult(CommandResultStatus.Failure), "no such folder");
        var manifest = Path.Combine(projectDirectoryPath, "Fort.toml");
        if (!File.Exists(manifest))
            return Done(new InitializeLibraryManagerResult(CommandResultStatus.Skip), "no Fort.toml, nothing to read");
        var whitelist = File.ReadLines(manifest).FirstOrDefault(line => line.StartsWith("whitelist", StringComparison.Ordinal));
        return Done(new InitializeLibraryManagerResult(CommandResultStatus.Success), whitelist ?? "no source folders");
    }

    private Outcome<RenameComponentResult> Rename(RenameComponentCommand c)
    {
        if (!c.ExtensionNid.Equals(Configurator.ExtensionNid))
            return Done(RenameComponentResult.AsFailure(), "no such extension");
        return _configurator.Rename(c.ComponentUId, c.NewName) is { } files
            ? Done(RenameComponentResult.AsSuccess(files), string.Join(", ", files))
            : Done(RenameComponentResult.AsFailure(), "no such component, or the name is taken");
    }
}
