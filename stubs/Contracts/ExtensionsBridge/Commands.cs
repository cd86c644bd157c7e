// Contract of the IDE's ExtensionsBridge module (the bridge to the library manager and the extension editors), written as a stand-in because the module's own assembly can't be had.
using ExtensionsBridge.Messages.CommandResults;
using MessageBus;
using UniformResourceName;

namespace ExtensionsBridge.Messages.Commands;

/// <summary>Asks the library manager to read the libraries of the project in <see cref="ProjectDirectoryPath"/>.</summary>
public sealed class InitializeLibraryManagerCommand : Command
{
    public InitializeLibraryManagerCommand(IMessageChannel<InitializeLibraryManagerResult> resultChannel, string projectDirectoryPath)
    {
        ResultChannel = resultChannel;
        ProjectDirectoryPath = projectDirectoryPath;
    }

    public IMessageChannel<InitializeLibraryManagerResult> ResultChannel { get; }
    public string ProjectDirectoryPath { get; }
}

/// <summary>Asks the extension <see cref="ExtensionNid"/> to rename a component; it renames the component's files too.</summary>
public sealed class RenameComponentCommand : Command
{
    public RenameComponentCommand(IMessageChannel<RenameComponentResult> resultChannel)
    {
        ResultChannel = resultChannel;
    }

    public IMessageChannel<RenameComponentResult> ResultChannel { get; }
    public required Guid ComponentUId { get; init; }
    public required NamespaceIdentifier ExtensionNid { get; init; }
    public required string NewName { get; init; }
}

/// <summary>Asks the extension <see cref="ExtensionNid"/> to drop the unsaved changes of a component.</summary>
public sealed class RollbackComponentChangesCommand : Command
{
    public RollbackComponentChangesCommand(IMessageChannel<RollbackComponentChangesResult> resultChannel,
        NamespaceIdentifier extensionNid, Guid componentUId)
    {
        ResultChannel = resultChannel;
        ExtensionNid = extensionNid;
        ComponentUId = componentUId;
    }

    public IMessageChannel<RollbackComponentChangesResult> ResultChannel { get; }
    public NamespaceIdentifier ExtensionNid { get; }
    public Guid ComponentUId { get; }
}
