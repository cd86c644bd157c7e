/*
 * Declares building the orchestrator that imports tags from a slave device into a configurator
 * device.
 */
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using AgentModel;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer;

public interface IImportTagsOrchestratorFactory
{
    /// <summary>
    /// The result goes to returnAddressHeader, and header is completed at the end.
    /// </summary>
    public IOrchestrator Create(Guid configuratorDeviceComponentUId, Guid slaveDeviceComponentUId, Urn pluginUrn, CompletionHeader header, ReturnAddressHeader<ImportTagsResult> returnAddressHeader);
}
