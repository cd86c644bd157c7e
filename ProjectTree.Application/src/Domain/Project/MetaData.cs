/*
 * Descriptive data of a project file: its file name, device target ids and versions, authors, and
 * the IDE versions it was created and last edited with.
 */
using System;
using System.Collections.Generic;
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

internal sealed class MetaData : ValueObject<MetaData>
{
    public SingleFileName FileName { get; }
    public FList<string> DeviceTargetUIds { get; }
    public FList<string> DeviceTargetVersions { get; }
    public string Authors { get; }
    internal Version LastEditedWithIdeVersion { get; }
    internal Version CreatedWithIdeVersion { get; }

    internal MetaData(
        SingleFileName fileName,
        FList<string> deviceTargetUIds,
        FList<string> deviceTargetVersions,
        string authors,
        Version lastEditedWithIdeVersion,
        Version createdWithIdeVersion
    )
    {
        // A null file name throws here; the other arguments are stored as given.
        FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
        DeviceTargetUIds = deviceTargetUIds;
        DeviceTargetVersions = deviceTargetVersions;
        Authors = authors;
        LastEditedWithIdeVersion = lastEditedWithIdeVersion;
        CreatedWithIdeVersion = createdWithIdeVersion;
    }

    /// <summary>
    /// Only the device target ids and the file name take part in equality, so two instances that
    /// differ only in versions or authors compare equal.
    /// </summary>
    protected override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return DeviceTargetUIds;
        yield return FileName;
    }
}
