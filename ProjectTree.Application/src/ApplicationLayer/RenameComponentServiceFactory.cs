/*
 * Builds one configured rename orchestrator per request. Dependencies injected once are passed
 * into each new instance, together with a fresh context built from the request arguments. The two
 * creators differ only in which step sequence they configure before returning. Per-rename state
 * lives in the orchestrator, not in the factory, so concurrent requests do not share it.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.Application.ApplicationLayer;
internal class RenameComponentServiceFactory : IRenameComponentServiceFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IAgent _projectSerializer;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IDomainHandlers _domainHandlers;

    /// <summary>
    /// The serializer is chosen by the InjectAgent attribute, because a plain IAgent parameter
    /// alone would not identify it.
    /// </summary>
    public RenameComponentServiceFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        [InjectAgent(InjectingAgentType.Serializer)] IAgent projectSerializer,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        IDomainHandlers domainHandlers)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _projectRepository = projectRepository;
        _projectSerializer = projectSerializer;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _domainHandlers = domainHandlers;
    }

    /// <summary>
    /// Some/Tap/Unwrap just constructs the orchestrator and registers its plugin steps before
    /// handing it out.
    /// </summary>
    public IOrchestrator CreateForPlugin(Guid componentUId, string newName, Urn pluginUrn, IMessageChannel<RenameComponentResult> returnChannel, CompletionHeader completionHeader)
        => Some(new RenameComponentOrchestrator(
                _errorHandler,
                _logAgent,
                new RenameComponentContext(componentUId, newName, pluginUrn, returnChannel, completionHeader),
                _projectRepository,
                _projectSerializer,
                _messageBus,
                _returnAddress,
                _domainHandlers))
            .Tap(service =>
                service.ConfigureForPlugin())
            .Unwrap();

    /// <summary>
    /// The extension identifier is later read from pluginUrn's namespace identifier.
    /// </summary>
    public IOrchestrator CreateForExtension(Guid componentUId, string newName, Urn pluginUrn, IMessageChannel<RenameComponentResult> returnChannel, CompletionHeader completionHeader)
        => Some(new RenameComponentOrchestrator(
            _errorHandler,
            _logAgent,
            new RenameComponentContext(componentUId, newName, pluginUrn, returnChannel, completionHeader),
            _projectRepository,
            _projectSerializer,
            _messageBus,
            _returnAddress,
            _domainHandlers))
        .Tap(service =>
            service.ConfigureForExtension())
        .Unwrap();
}
