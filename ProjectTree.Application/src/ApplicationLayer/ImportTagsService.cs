/*
 * Runs a tag import as a three-step saga: read the tag map from the configurator device, import it
 * into the plugin, then open the slave component's editor tab. The helper methods build and send
 * each bus request and turn its reply into ContinueSaga or SagaFailure. The tag map from the
 * configurator's reply is kept in _tagMap for building the link command. When the saga ends, the
 * caller's result channel gets a success or failure result, and after that send the completion
 * header is completed.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using ConfigurationEditor.Messages.Queries;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using OwenAlta.Messages.Commands;
using OwenAlta.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed partial class ImportTagsService : Orchestrator
{
    private readonly IMessageBus _messageBus;
    private readonly Guid _configuratorDeviceUId;

    private readonly IReturnAddress _returnAddress;
    private readonly Guid _slaveDeviceComponentUId;

    private readonly ReturnAddressHeader<ImportTagsResult> _returnHeader;
    private readonly CompletionHeader _completionHeader;
    private readonly Urn _pluginUrn;
    /// <summary>
    /// Stays None until HandleTagMapResponse stores the configurator's reply.
    /// CreateLinkToDeviceCommand unwraps it, so the link command can only be built after that reply
    /// has arrived.
    /// </summary>
    private Option<string> _tagMap;

    public ImportTagsService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        Guid configuratorDeviceUId,
        IReturnAddress returnAddress,
        Guid slaveDeviceComponentUId,
        ReturnAddressHeader<ImportTagsResult> returnHeader,
        CompletionHeader completionHeader,
        Urn pluginUrn)
        : base(errorHandler, logAgent)
    {
        _messageBus = messageBus;
        _configuratorDeviceUId = configuratorDeviceUId;
        _returnAddress = returnAddress;
        _slaveDeviceComponentUId = slaveDeviceComponentUId;
        _returnHeader = returnHeader;
        _completionHeader = completionHeader;
        _pluginUrn = pluginUrn;

        AddReadOnlyStep(nameof(GetTagsFromConfigurator), GetTagsFromConfigurator);
        AddPivotingStep(nameof(ImportTagsInPlugin), ImportTagsInPlugin);
        AddRepeatableStep(nameof(OpenComponentTab), OpenComponentTab);
    }

    /// <summary>
    /// Asks the configurator for the tag map of its device; the single reply goes to
    /// HandleTagMapResponse.
    /// </summary>
    private Task GetTagsFromConfigurator() =>
        Prelude.Some(_returnAddress.CreateSingleMessageChannel<GetTagMapResponse>(HandleTagMapResponse))
            .Map(channel => CreateGetTagMapQuery(_returnAddress.CreateHeader(channel)))
            .Tap(SendGetTagMapQuery);

    /// <summary>
    /// Hands the stored tag map to the slave device's plugin; the single reply goes to
    /// HandleLinkToDeviceResult.
    /// </summary>
    private Task ImportTagsInPlugin() =>
        Prelude.Some(_returnAddress.CreateSingleMessageChannel<LinkToDeviceResult>(HandleLinkToDeviceResult))
            .Map(channel => CreateLinkToDeviceCommand(_returnAddress.CreateHeader(channel)))
            .Tap(SendLinkToDeviceCommand);

    private Task OpenComponentTab()
    {
        // The reply's content is ignored: any OpenComponentEditorTabResult continues the saga.
        return Prelude.Some(_returnAddress.CreateSingleMessageChannel<OpenComponentEditorTabResult>(
                _ => ContinueSaga()))
            .Tap(returnChannel => 
                _messageBus.Send(
                    new OpenComponentEditorTabCommand(returnChannel, _pluginUrn, _slaveDeviceComponentUId)));
    }

    /// <summary>
    /// The result send finishes before the completion header is completed, so the request is only
    /// marked done once the caller has the result.
    /// </summary>
    protected override Task OnSagaCompleted()
    {
        return _returnHeader.ResultChannel
            .Send(ImportTagsResult.AsSuccess())
            .Then(() => _completionHeader.Complete());
    }

    protected override Task OnSagaFailed()
    {
        return _returnHeader.ResultChannel
            .Send(ImportTagsResult.AsFailure())
            .Then(() => _completionHeader.Complete());
    }

    private Task HandleTagMapResponse(GetTagMapResponse response)
    {
        // The tag map is stored first and the saga continues afterwards, so later steps already
        // see it.
        return Task.CompletedTask
            .Then(() => _tagMap = response.TagMap.Data)
            .Then(ContinueSaga);
    }

    private GetTagMapQuery CreateGetTagMapQuery(ReturnAddressHeader<GetTagMapResponse> header)
    {
        // The query carries the configurator device UId as its correlation id.
        return new GetTagMapQuery(header)
        {
            CorrelationId = _configuratorDeviceUId
        };
    }

    private Task SendGetTagMapQuery(GetTagMapQuery query)
    {
        return _messageBus.Send(query);
    }

    private Task HandleLinkToDeviceResult(LinkToDeviceResult result)
    {
        // A failed link result fails the saga instead of continuing it.
        return result.IsFailure ? SagaFailure() : ContinueSaga();
    }

    private LinkToDeviceCommand CreateLinkToDeviceCommand(ReturnAddressHeader<LinkToDeviceResult> header)
    {
        // Unwrap needs _tagMap to be set already. The slave UId is passed before the configurator
        // UId.
        return new LinkToDeviceCommand(
            header,
            _tagMap.Unwrap(),
            _slaveDeviceComponentUId,
            _configuratorDeviceUId,
            _pluginUrn);
    }

    private Task SendLinkToDeviceCommand(LinkToDeviceCommand command)
    {
        return _messageBus.Send(command);
    }
}
