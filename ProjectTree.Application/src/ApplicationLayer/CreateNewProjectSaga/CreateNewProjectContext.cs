/*
 * Carries in one read-only value everything a new-project saga needs. That is the ids for the new
 * project, its device, its connection settings and its task manager, plus the device target, file
 * name, modification id, authors, IDE version, the completion header and the channel that receives
 * the result.
 */
using System;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;

public readonly struct CreateNewProjectContext
{
    public CreateNewProjectContext(Guid newProjectUId,
        Guid deviceUId,
        Guid connectionSettingsComponentUId,
        Guid taskManagerUid,
        string deviceTargetUniqueId,
        string projectFileName,
        string modificationId,
        string authors,
        Version altaIdeVersion,
        CompletionHeader header,
        IMessageChannel<CreateNewProjectResult> returnChannel)
    {
        NewProjectUId = newProjectUId;
        DeviceUId = deviceUId;
        ConnectionSettingsComponentUId = connectionSettingsComponentUId;
        TaskManagerUid = taskManagerUid;
        // The constructor's deviceTargetUniqueId is stored here. Unlike the other values, this
        // property is internal to the assembly.
        DeviceTargetUId = deviceTargetUniqueId;
        ProjectFileName = projectFileName;
        ModificationId = modificationId;
        Authors = authors;
        AltaIdeVersion = altaIdeVersion;
        Header = header;
        ReturnChannel = returnChannel;
    }

    public Guid NewProjectUId { get; }
    public Guid DeviceUId { get; }
    public Guid ConnectionSettingsComponentUId { get; }
    public Guid TaskManagerUid { get; }
    internal string DeviceTargetUId { get; }
    public string ProjectFileName { get; }
    public string ModificationId { get; }
    public string Authors { get; }
    public Version AltaIdeVersion { get; }

    public CompletionHeader Header { get; }

    public IMessageChannel<CreateNewProjectResult> ReturnChannel { get; }
}
