/*
 * Notification that a component was renamed. It carries the new name, the new file names, the
 * component UId and the sender plugin's Urn. The constructor throws ArgumentException, naming the
 * offending parameter, before any property is set.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using AgentModel.Messages;
using UniformResourceName;

namespace ProjectTree.Application.Messages;

public sealed class ComponentNameChanged : Message<CompletionHeader>
{
    public string NewName { get; }
    public ImmutableArray<string> NewFileNames { get; }
    public Guid ComponentUId { get; }

    public Urn SenderPluginUrn { get; }

    public ComponentNameChanged(
        CompletionHeader header, 
        Guid componentUId, 
        string newName,
        ImmutableArray<string> fileNames, 
        Urn senderPluginUrn) : 
        base(header)
    {
        if (componentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(componentUId));
        }
        
        if (string.IsNullOrWhiteSpace(newName)) 
        {
            throw new ArgumentException(null, nameof(newName));
        }

        // At least one file name is required and each one must have visible text; for example
        // ["a.st", " "] fails on the second entry.
        if (fileNames.Length < 1 || fileNames.Any(string.IsNullOrWhiteSpace))
        {
            throw new ArgumentException(null, nameof(fileNames));
        }
        
        // senderPluginUrn is stored without any check.
        NewName = newName;
        ComponentUId = componentUId;
        NewFileNames = fileNames;
        SenderPluginUrn = senderPluginUrn;
    }
}
