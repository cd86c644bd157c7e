/*
 * Declares the factory for the component removal orchestrator.
 */
using AgentModel;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using AgentModel.Serialization;
using MessageBus;
using MessageBus.MessageHeaders;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Application.ApplicationLayer;

public interface IRemoveComponentOrchestratorFactory
{
    /// <summary>
    /// Only the completion header is passed here; which component is removed is not part of this
    /// call.
    /// </summary>
    IOrchestrator Create(CompletionHeader header);
}
