/*
 * Holds everything needed to add a new component as one immutable value: the new, device and
 * parent component ids, the target component id, the instance name, the completion header and a
 * channel typed for AddNewComponentResult replies.
 */
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Messages.CommandResults;
using System;

namespace ProjectTree.Application.Messages;

/// <summary>
/// As a readonly struct it is copied by value. A default instance has empty Guids and null
/// references, because only the constructor sets them.
/// </summary>
public readonly struct AddNewComponentContext
{
    public AddNewComponentContext(Guid newComponentUId, Guid deviceComponentUId, string targetComponentId, string newComponentInstanceName, Guid parentComponentUId, CompletionHeader header, IMessageChannel<AddNewComponentResult> returnChannel)
    {
        TargetComponentId = targetComponentId;
        DeviceComponentUId = deviceComponentUId;
        NewComponentInstanceName = newComponentInstanceName;
        ParentComponentUId = parentComponentUId;
        Header = header;
        ReturnChannel = returnChannel;
        NewComponentUId = newComponentUId;
    }

    public Guid NewComponentUId { get; }
    internal Guid DeviceComponentUId { get; }
    internal string TargetComponentId { get; }
    internal string NewComponentInstanceName { get; }
    public Guid ParentComponentUId { get; }
    internal CompletionHeader Header { get; }
    internal IMessageChannel<AddNewComponentResult> ReturnChannel { get; }
}
