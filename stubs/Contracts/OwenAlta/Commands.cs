// Contract of the IDE's OwenAlta module (the IDE shell: editor tabs and message views), written as a stand-in because the module's own assembly can't be had.
using MessageBus;
using OwenAlta.Messages.CommandResults;
using UniformResourceName;

namespace OwenAlta.Messages.Commands;

/// <summary>Opens (or brings forward) the editor tab of the plug-in <see cref="PluginUrn"/> for a component.</summary>
public sealed class OpenComponentEditorTabCommand : Command
{
    public OpenComponentEditorTabCommand(IMessageChannel<OpenComponentEditorTabResult> resultChannel, Urn pluginUrn,
        Guid componentUId)
    {
        ResultChannel = resultChannel;
        PluginUrn = pluginUrn;
        ComponentUId = componentUId;
    }

    public IMessageChannel<OpenComponentEditorTabResult> ResultChannel { get; }
    public Urn PluginUrn { get; }
    public Guid ComponentUId { get; }
}

public enum MessageIcon
{
    Error,
}

/// <summary>Shows a message in a view the user has to close; without an icon when none is given.</summary>
public sealed class ShowMessageViewCommand : Command
{
    public ShowMessageViewCommand(string message, MessageIcon? icon = null)
    {
        Message = message;
        Icon = icon;
    }

    public string Message { get; }
    public MessageIcon? Icon { get; }
}
