/*
 * Declares adding a configurator device component from its name, file names and device URN.
 */
using System.Collections.Immutable;
using AgentModel.Messages;
using MessageBus.MessageHeaders;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.ApplicationLayer.CommonWorkflowSteps;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

public interface IAddConfiguratorDeviceComponent
{
    /// <summary>
    /// correlationId ties this addition to its request, and the header is completed when the
    /// addition ends.
    /// </summary>
    Task Add(
        Guid correlationId,
        string deviceName,
        ImmutableArray<string> fileNames,
        Urn deviceUrn,
        CompletionHeader header);
}
