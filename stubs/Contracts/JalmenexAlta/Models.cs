// Contract of the IDE's JalmenexAlta module (the IDE shell: project tree view, editor tabs, dialogs), written as a stand-in because the module's own assembly can't be had.
namespace JalmenexAlta.Messages;

/// <summary>A device target of the project: the file it was read from and its unique id.</summary>
public sealed class DeviceTarget
{
    public DeviceTarget(string fileName, string uniqueId)
    {
        FileName = fileName;
        UniqueId = uniqueId;
    }

    public string FileName { get; }
    public string UniqueId { get; }
}
