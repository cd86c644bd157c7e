/*
 * Reports that a component was renamed, carrying its id, the new name and the URN of the sending
 * plugin; bad input fails at construction.
 */
using AgentModel.Messages;
using System;
using UniformResourceName;

namespace ProjectTree.Application.Messages;

public sealed class ComponentNameChanged : Message<CompletionHeader>
{
    public ComponentNameChanged(CompletionHeader header, Guid componentUId, string newName, Urn senderPluginUrn) : base(header)
    {
        // An empty Guid, or a name that is null, empty or whitespace, throws ArgumentException
        // naming the parameter; the sender URN is not checked.
        if (componentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(componentUId));
        }

        if (string.IsNullOrWhiteSpace(newName))
        {
            throw new ArgumentException(null, nameof(newName));
        }

        NewName = newName;
        ComponentUId = componentUId;
        SenderPluginUrn = senderPluginUrn;
    }

    public string NewName { get; }
    public Guid ComponentUId { get; }
    public Urn SenderPluginUrn { get; }
}
