/*
 * Result of deserializing a project: the project's unique id, its file name and the deserialized
 * data for each device, carried with the completion header.
 */
using AgentModel.Messages;
using FunctionalProgramming;
using ProjectTree.Application.BoundaryObjects;

namespace ProjectTree.Application.Messages.ProjectSerializer;

internal sealed class DeserializeResult : Message<CompletionHeader>
{
    public Guid ProjectUniqueId { get; }

    public string ProjectFileName { get; }

    /// <summary>
    /// An FList of per-device data, one entry for each device read from the file.
    /// </summary>
    public FList<DeserializedDeviceData> Devices { get; }

    internal DeserializeResult(CompletionHeader header, Guid projectUniqueId, string projectFileName, FList<DeserializedDeviceData> devices) : base(header)
    {
        ProjectFileName = projectFileName;
        Devices = devices;
        ProjectUniqueId = projectUniqueId;
    }
}
