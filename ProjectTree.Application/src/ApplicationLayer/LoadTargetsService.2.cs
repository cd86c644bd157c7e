/*
 * Handles a LoadTargets request. It asks the filename finder for target files and registers a
 * one-off domain handler. That handler publishes a targets-loaded event built from the device
 * targets once the repository reports DeviceTargetRepositoryInitialized. The paths and handler
 * then go to the injected target serializer, and the request header is completed after that send
 * finishes.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.Messages;

namespace ProjectTree.Application.ApplicationLayer;

using static FunctionalProgramming.Prelude;

internal sealed class LoadTargetsService : BaseAgent
{
    private readonly IFindTargetsFilenamesService _findTargetsFilenamesService;
    private readonly IAgent _targetSerializer;
    private readonly IDomainHandlers _domainHandlers;
    private readonly MessageBus.IMessageBus _messageBus;

    public LoadTargetsService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IFindTargetsFilenamesService findTargetsFilenamesService,
        [InjectAgent(InjectingAgentType.TargetSerializer)]
        IAgent targetSerializer,
        IDomainHandlers domainHandlers,
        MessageBus.IMessageBus messageBus)
        : base(errorHandler, logAgent)
    {
        _findTargetsFilenamesService = findTargetsFilenamesService;
        _targetSerializer = targetSerializer;
        _domainHandlers = domainHandlers;
        _messageBus = messageBus;

        RegisterHandler<LoadTargets>(Handle);
    }

    private async Task Handle(LoadTargets c)
    {
        IImmutableList<string> paths = _findTargetsFilenamesService.Find();
        // With no files found, nothing is registered or sent and the header is left as is.
        if (paths.Count is 0)
            return;

        // The returned handler object travels inside the deserialize message. This is how the
        // serializer side is tied to the publish step.
        DomainEventHandler handler = _domainHandlers.RegisterHandler<DeviceTargetRepositoryInitialized>(
            ev => _messageBus.Send(ev.DeviceTargets.ToTargetsLoadedEvent()));

        await _targetSerializer.Send(new DeserializeDeviceTargetsFromPath(paths, handler));
        // Completion waits for the serializer send to finish, so callers see the request done only
        // after deserialization has been requested.
        c.Header.Complete();
    }
}
