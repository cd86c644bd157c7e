// ProjectTree message contract: the command that asks the module to rename a component.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public sealed class RenameComponentCommand : Command
{
    /// <summary>
    /// Stores the arguments unchanged and checks none of them, so an empty or null new name is
    /// passed on as given.
    /// </summary>
    public RenameComponentCommand(ReturnAddressHeader<RenameComponentResult> header, Guid componentUId, string newName, Urn pluginUrn)
    {
        Header = header;
        ComponentUId = componentUId;
        NewName = newName;
        PluginUrn = pluginUrn;
    }

    /// <summary>
    /// The address the handler answers at; its type parameter ties this command to a
    /// RenameComponentResult.
    /// </summary>
    public ReturnAddressHeader<RenameComponentResult> Header { get; }
    public Guid ComponentUId { get; }
    public string NewName { get; }
    public Urn PluginUrn { get; }
}
