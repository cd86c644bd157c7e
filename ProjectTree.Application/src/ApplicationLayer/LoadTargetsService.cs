/*
 * Handles a LoadTargets message by finding target file names and, if any exist, asking the target
 * serializer to deserialize them from those paths. The request carries a domain handler registered
 * for DeviceTargetRepositoryInitialized. That handler translates the loaded device targets into a
 * targets-loaded event and sends it on the bus. The LoadTargets header is completed only on the
 * branch where files were found; with none, nothing is sent and the header is left untouched.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Exceptions;
using MessageBus;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;
using FunctionalProgramming;

namespace ProjectTree.Application.ApplicationLayer
{
    internal sealed class LoadTargetsService : BaseAgent
    {
        private readonly IFindTargetsFilenamesService _findTargetsFilenamesService;
        private readonly IAgent _targetSerializer;
        private readonly IDomainHandlers _domainHandlers;
        private readonly IMessageBus _messageBus;

        public LoadTargetsService(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IFindTargetsFilenamesService findTargetsFilenamesService,
            [InjectAgent(InjectingAgentType.TargetSerializer)] IAgent targetSerializer,
            IDomainHandlers domainHandlers,
            IMessageBus messageBus) : base(
            errorHandler,
            logAgent)
        {
            _findTargetsFilenamesService = findTargetsFilenamesService;
            _targetSerializer = targetSerializer;
            _domainHandlers = domainHandlers;
            _messageBus = messageBus;
            RegisterHandler<LoadTargets>(Handle);
        }

        /// <summary>
        /// ToImmutableArray materializes the found names once, so the length check and the
        /// serializer request use the same array. For example, two names pass the filter and are
        /// sent, while zero names fall into the None branch, which only returns a completed task.
        /// </summary>
        private Task Handle(LoadTargets c) =>
            Prelude.Some(_findTargetsFilenamesService.Find().ToImmutableArray())
                .Where(fileNames => fileNames.Length != 0)
                .Tap(fileNames =>
                    _targetSerializer.Send(new DeserializeDeviceTargetsFromPath(
                        fileNames,
                        _domainHandlers.RegisterHandler<DeviceTargetRepositoryInitialized>(
                            ev => _messageBus.Send(Translator.ToTargetsLoadedEvent(ev.DeviceTargets))))))
                .Match(
                    _ => Task.CompletedTask.Then(() => c.Header.Complete()),
                    () => Task.CompletedTask);
    }
}
