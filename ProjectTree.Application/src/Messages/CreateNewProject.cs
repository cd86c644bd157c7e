/*
 * Requests a new project for a given device target, carrying the project file name, modification
 * name and authors with the completion header; the values are stored without checks.
 */
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public sealed class CreateNewProject : Message<CompletionHeader>
{
    public CreateNewProject(CompletionHeader header, string deviceTargetUniqueId, string projectFileName, string modificationName, string authors) : base(header)
    {
        DeviceTargetUniqueId = deviceTargetUniqueId;
        ProjectFileName = projectFileName;
        ModificationName = modificationName;
        Authors = authors;
    }

    internal string DeviceTargetUniqueId { get; }

    public string ProjectFileName { get; }

    public string ModificationName { get; }

    public string Authors { get; }

}
