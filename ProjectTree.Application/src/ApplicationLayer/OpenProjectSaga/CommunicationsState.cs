/*
 * An immutable value bundling what the communications orchestrator needs for one device. It holds
 * the device and component ids, the device target id, the project file name and the deserialized
 * communication components.
 */
using FunctionalProgramming;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

internal readonly struct CommunicationsState
{
    internal Guid DeviceUId { get; }
    internal Guid ComponentUId { get; }
    internal string InstanceName { get; }

    internal FList<ConnectableComponent> ConnectableComponents { get; }

    internal string DeviceTargetUId { get; }

    /// <summary>
    /// Top-level deserialized components, each carrying its Children; the orchestrator counts both
    /// levels but starts orchestrators only for the top level.
    /// </summary>
    internal FList<DeserializedProjectComponentData> CommunicationComponents { get; }

    internal SingleFileName ProjectFileName { get; }

    internal CommunicationsState(
        Guid deviceUId,
        Guid componentUId,
        string instanceName,
        FList<DeserializedProjectComponentData> communicationComponents,
        FList<ConnectableComponent> connectableComponents,
        string deviceTargetUId,
        SingleFileName projectFileName)
    {
        DeviceUId = deviceUId;
        ComponentUId = componentUId;
        InstanceName = instanceName;
        CommunicationComponents = communicationComponents;
        ConnectableComponents = connectableComponents;
        DeviceTargetUId = deviceTargetUId;
        ProjectFileName = projectFileName;
    }
}
