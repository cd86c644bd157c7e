/*
 * Requests renaming a component to NewName through the given plugin, and carries a channel typed
 * for RenameComponentResult so the outcome can be sent back on it.
 */
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Messages.CommandResults;
using System;
using UniformResourceName;

namespace ProjectTree.Application.Messages;

public sealed class RenameComponent : Message<CompletionHeader>
{
    public RenameComponent(CompletionHeader header, Guid componentUId, string newName, Urn pluginUrn, IMessageChannel<RenameComponentResult> returnChannel) : base(header)
    {
        ComponentUId = componentUId;
        NewName = newName;
        PluginUrn = pluginUrn;
        ReturnChannel = returnChannel;
    }

    public Guid ComponentUId { get; }
    public string NewName { get; }
    public Urn PluginUrn { get; }
    public IMessageChannel<RenameComponentResult> ReturnChannel { get; }
}
