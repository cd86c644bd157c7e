/*
 * Request to create a project for a device target, given its unique id, a project file name and a
 * modification name. All three values are stored unvalidated.
 */
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public sealed class CreateNewProject : Message<CompletionHeader>
{
    /// <summary>
    /// Only this member is internal, so code outside the assembly can read the file and
    /// modification names but not the target id.
    /// </summary>
    internal string DeviceTargetUniqueId { get; }
    
    public string ProjectFileName { get; }
    
    public string ModificationName { get; }

    public CreateNewProject(
        CompletionHeader header, 
        string deviceTargetUniqueId,
        string projectFileName,
        string modificationName) : 
        base(header)
    {
        DeviceTargetUniqueId = deviceTargetUniqueId;
        ProjectFileName = projectFileName;
        ModificationName = modificationName;
    }
}
