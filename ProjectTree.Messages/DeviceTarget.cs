// ProjectTree message contract: a loaded device target (controller description) a project can be created for.
using System.Collections.Immutable;

namespace ProjectTree.Messages;

public sealed class DeviceTarget
{
    public DeviceTarget(string uniqueId, string displayName, string fileName, ImmutableArray<Modification> modifications)
    {
        UniqueId = uniqueId;
        DisplayName = displayName;
        FileName = fileName;
        Modifications = modifications;
    }

    public string UniqueId { get; }
    public string DisplayName { get; }
    public string FileName { get; }
    public ImmutableArray<Modification> Modifications { get; }
}
