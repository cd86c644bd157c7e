// ProjectTree message contract: the command that asks the module to create a new project for a device target.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public sealed class CreateNewProjectCommand : Command
{
    /// <summary>
    /// Each argument is stored as given, with no checks, so a null file name or an empty Guid goes
    /// on to the handler unchanged.
    /// </summary>
    public CreateNewProjectCommand(ReturnAddressHeader<CreateNewProjectResult> header, Guid newProjectUId, string deviceTargetUniqueId, string projectFileName, string modificationName, string authors, Version altaIdeVersion)
    {
        Header = header;
        NewProjectUId = newProjectUId;
        DeviceTargetUniqueId = deviceTargetUniqueId;
        ProjectFileName = projectFileName;
        ModificationName = modificationName;
        Authors = authors;
        AltaIdeVersion = altaIdeVersion;
    }

    /// <summary>
    /// The address the handler answers at; its type parameter ties this command to a
    /// CreateNewProjectResult.
    /// </summary>
    public ReturnAddressHeader<CreateNewProjectResult> Header { get; }
    /// <summary>
    /// Supplied by the sender, so the Guid of the project to be created is known to it before the
    /// reply comes back.
    /// </summary>
    public Guid NewProjectUId { get; }
    public string DeviceTargetUniqueId { get; }
    public string ProjectFileName { get; }
    public string ModificationName { get; }
    public string Authors { get; }
    public Version AltaIdeVersion { get; }
}
