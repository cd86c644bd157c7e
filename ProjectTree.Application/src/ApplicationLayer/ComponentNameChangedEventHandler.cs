/*
 * Completes the header of every ComponentNameChanged message it receives and does nothing else
 * with it.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Exceptions;
using MessageBus;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer
{
    internal sealed class ComponentNameChangedEventHandler : BaseAgent<ComponentNameChanged>
    {
        private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
        private readonly IMessageBus _messageBus;
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent _projectSerializer;
        private readonly IDomainHandlers _domainHandlers;
        private readonly IReturnAddress _returnAddress;

        public ComponentNameChangedEventHandler(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IMessageBus messageBus,
            IDomainHandlers domainHandlers,
            IReturnAddress returnAddress,
            [InjectAgent(InjectingAgentType.Serializer)] IAgent projectSerializer,
            IRepositoryAgent<Domain.Project.Project> projectRepository) : base(
            errorHandler,
            logAgent)
        {
            _errorHandler = errorHandler;
            _domainHandlers = domainHandlers;
            _returnAddress = returnAddress;
            _messageBus = messageBus;
            _projectSerializer = projectSerializer;
            _projectRepository = projectRepository;

            // Registering in the constructor routes ComponentNameChanged messages to Handle as
            // soon as the agent exists. Handle can be static because it touches only the incoming
            // message.
            RegisterHandler<ComponentNameChanged>(Handle);
        }

        private static void Handle(ComponentNameChanged e) =>
            e.Header.Complete();
    }
}
