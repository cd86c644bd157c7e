/*
 * Opens all communication components of one device when a project is loaded. A saga runs two steps
 * in a fixed order. The first counts the components and rejects the saga if there are none. The
 * second starts one component orchestrator per top-level entry, all sharing a trigger sized by
 * that count. Any MultipleUartUsageDetected messages received meanwhile are merged and published
 * once the saga completes. The parent orchestrator is told AllCommunicationsOpenedFromFile on
 * completion, failure or rejection alike.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages.OpenProjectSaga;
using ProjectTree.Application.Properties;
using ProjectTree.Messages.Events;
using System;
using System.Threading.Tasks;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga
{
    internal sealed class CommunicationsOrchestrator : Orchestrator
    {
        private readonly IMessageBus _messageBus;
        private readonly IAgent _parentOrchestrator;
        private readonly ICommunicationComponentOrchestratorFactory _componentOrchestratorFactory;
        private readonly CommunicationsState _state;
        /// <summary>
        /// Filled by Handle while component orchestrators run; new events are put at the front, and
        /// the order does not matter because OnSagaCompleted removes duplicates.
        /// </summary>
        private FList<MultipleUartUsageDetected> _multipleUartUsageDetectedEvents = FList.Empty;
        /// <summary>
        /// Set only by the first step; DeserializeComponents unwraps it, which relies on the count
        /// step having run and continued first.
        /// </summary>
        private Option<int> _componentCount;

        public CommunicationsOrchestrator(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IMessageBus messageBus,
            IAgent parentOrchestrator,
            ICommunicationComponentOrchestratorFactory componentOrchestratorFactory,
            CommunicationsState state)
            : base(errorHandler, logAgent)
        {
            _messageBus = messageBus;
            _parentOrchestrator = parentOrchestrator;
            _componentOrchestratorFactory = componentOrchestratorFactory;
            _state = state;
            AddReadOnlyStep("CalculateCommunicationCount", CalculateCommunicationCount);
            AddPivotingStep("DeserializeComponents", DeserializeComponents);
            RegisterHandler<MultipleUartUsageDetected>(Handle);
        }

        private void Handle(MultipleUartUsageDetected ev)
        {
            _multipleUartUsageDetectedEvents = _multipleUartUsageDetectedEvents.AddFirst(ev);
        }

        /// <summary>
        /// A count of zero rejects the saga with the CommunicationComponentsNotFound resource. Any
        /// positive count is stored and the saga continues.
        /// </summary>
        private Task CalculateCommunicationCount() =>
            Prelude.Some(CalculateCommunicationCount(_state.CommunicationComponents))
                .Where(count => count > 0)
                .Match(
                    count =>
                        Task.CompletedTask.Then(() => _componentCount = count)
                            .Then(ContinueSaga),
                    () => RejectSaga(Resources.CommunicationComponentsNotFound));

        private Task DeserializeComponents()
        {
            // The trigger calls ContinueSaga once it has received as many completions as the
            // count, or SagaFailure if one fails. The count includes children, but this loop
            // starts orchestrators only for top-level entries. Each orchestrator gets a fresh
            // Guid, the device's component id as its parent and Self as the agent that receives
            // its MultipleUartUsageDetected messages.
            return Prelude.Some(Trigger.CreateByCount(_componentCount.Unwrap(), ContinueSaga, SagaFailure))
                .Tap(trigger =>
                    _state.CommunicationComponents.ForEach(data =>
                        _componentOrchestratorFactory
                            .Create(
                                data,
                                _state.DeviceTargetUId,
                                _state.ProjectFileName,
                                Guid.NewGuid(),
                                _state.ComponentUId,
                                _state.DeviceUId,
                                trigger,
                                Self)
                            .Start()));
        }

        /// <summary>
        /// UART ids from all collected events are flattened and de-duplicated, so a UART reported
        /// by two components is sent once. The bus event is sent even when no event arrived, and
        /// the parent is notified only after that send.
        /// </summary>
        protected override Task OnSagaCompleted() =>
            _multipleUartUsageDetectedEvents
                .AsTask()
                .Then((FList<MultipleUartUsageDetected> events) =>
                    events
                        .SelectMany(ev => ev.UartComponents)
                        .Distinct())
                .Then(uartUids => _messageBus.Send(new MultipleUartUsageDetectedEvent(uartUids)))
                .Then(() => _parentOrchestrator.Send(new AllCommunicationsOpenedFromFile()));

        /// <summary>
        /// On failure or rejection, collected UART events are dropped and only the parent is
        /// notified, so the open-project flow still continues.
        /// </summary>
        protected override Task OnSagaFailed() =>
            _parentOrchestrator.Send(new AllCommunicationsOpenedFromFile());

        protected override Task OnSagaRejected() =>
            _parentOrchestrator.Send(new AllCommunicationsOpenedFromFile());

        /// <summary>
        /// Counts each top-level component plus its direct children; grandchildren are not counted.
        /// Example: two components, the first with three children and the second with none, give 1
        /// + 3 + 1 = 5.
        /// </summary>
        private static int CalculateCommunicationCount(FList<DeserializedProjectComponentData> communications)
        {
            var count = 0;

            while (!communications.IsEmpty)
            {
                count++;
                var children = communications.Head.Children;

                while (!children.IsEmpty)
                {
                    count++;
                    children = children.Tail;
                }
                communications = communications.Tail;
            }

            return count;
        }

        private static Func<string, string> GetAbsolutePath(SingleFileName projectFileName)
        {
            var path = projectFileName.GetFilePath();
            return fileName => System.IO.Path.Combine(path, fileName);
        }
    }
}
