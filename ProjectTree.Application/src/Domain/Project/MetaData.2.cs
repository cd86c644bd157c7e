/*
 * Value object pairing a file name with device target ids and versions; a null file name is
 * rejected at construction.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

internal sealed class MetaData : AgentModel.ValueObject<MetaData>
{
    public SingleFileName FileName { get; }
    public FList<string> DeviceTargetUIds { get; }
    public FList<string> DeviceTargetVersions { get; }

    internal MetaData(SingleFileName fileName, FList<string> deviceTargetUIds, FList<string> deviceTargetVersions)
    {
        FileName = (fileName ?? throw new ArgumentNullException(nameof(fileName)));
        DeviceTargetUIds = deviceTargetUIds;
        DeviceTargetVersions = deviceTargetVersions;
    }

    /// <summary>
    /// Equality uses only the target ids and the file name, so instances that differ just in
    /// DeviceTargetVersions compare equal.
    /// </summary>
    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return DeviceTargetUIds;
        yield return FileName;
    }
}
