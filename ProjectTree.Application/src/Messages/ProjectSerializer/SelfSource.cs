/*
 * Holds the outcome of reading a project file. DeserializeResult carries the project id, file
 * name, authors, the device and configurator device lists and optional IDE version details, while
 * ProjectDeserializationFailed is an empty marker for failure.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.BoundaryObjects;
using System;

namespace ProjectTree.Application.Messages.ProjectSerializer;

internal sealed class DeserializeResult
{
    internal DeserializeResult(Guid projectUniqueId, string projectFileName, FList<DeserializedDeviceData> devices, FList<DeserializedConfiguratorDeviceData> configuratorDevices, string authors, Option<Version> lastEditedWithIdeVersion, Option<Version> createdWithIdeVersion)
    {
        ProjectFileName = projectFileName;
        Devices = devices;
        ProjectUniqueId = projectUniqueId;
        ConfiguratorDevices = configuratorDevices;
        Authors = authors;
        LastEditedWithIdeVersion = lastEditedWithIdeVersion;
        CreatedWithIdeVersion = createdWithIdeVersion;
    }

    public Guid ProjectUniqueId { get; }
    public string ProjectFileName { get; }
    /// <summary>
    /// Both IDE versions are Option values, so a missing version is expressed without null.
    /// </summary>
    public Option<Version> LastEditedWithIdeVersion { get; }
    public Option<Version> CreatedWithIdeVersion { get; }
    public FList<DeserializedDeviceData> Devices { get; }
    public FList<DeserializedConfiguratorDeviceData> ConfiguratorDevices { get; }

    /// <summary>
    /// Authors contains the name of the project authors
    /// </summary>
    public string Authors { get; }
}

/// <summary>
/// Carries no data; its type alone signals that deserialization did not succeed.
/// </summary>
internal sealed class ProjectDeserializationFailed
{
    public ProjectDeserializationFailed()
    {
    }
}
