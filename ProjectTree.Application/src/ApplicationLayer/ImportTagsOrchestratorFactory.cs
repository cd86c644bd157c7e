/*
 * Builds one ImportTagsService orchestrator per import request. Each one combines the shared error
 * handler, logger, message bus and return address held here with the request's device identifiers,
 * plugin URN and headers.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed class ImportTagsOrchestratorFactory : IImportTagsOrchestratorFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logger;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;

    public ImportTagsOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logger,
        IMessageBus messageBus,
        IReturnAddress returnAddress)
    {
        _errorHandler = errorHandler;
        _logger = logger;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
    }

    /// <summary>
    /// The configurator UId comes before the return address and the slave UId after it, matching
    /// the ImportTagsService constructor. Both are Guids, so swapping them would still compile but
    /// would query and link the wrong devices.
    /// </summary>
    public IOrchestrator Create(
        Guid configuratorDeviceComponentUId,
        Guid slaveDeviceComponentUId,
        Urn pluginUrn, 
        CompletionHeader header,
        ReturnAddressHeader<ImportTagsResult> returnAddressHeader) =>
        new ImportTagsService(
            _errorHandler,
            _logger,
            _messageBus,
            configuratorDeviceComponentUId,
            _returnAddress,
            slaveDeviceComponentUId,
            returnAddressHeader,
            header,
            pluginUrn);
}
