/*
 * Renames a component's file in two stages: a command to the owning plugin, then an update of the
 * stored project. The plugin's reply arrives on a single-message channel. On success, the new name
 * is kept in _newFileNames and the saga continues, so the project step can read that name. The
 * project step applies the name, serializes a snapshot and, once that is saved, publishes the
 * mismatch-fixed and project-saved events. The outcome is reported on the caller's result channel.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using AgentModel;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectSerializer = ProjectTree.Application.Messages.ProjectSerializer;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Events;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.ChangeFileNameByComponentNameSaga;

class ChangeFileNameByComponentNameService : Orchestrator
{
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    private readonly IAgent _projectSerializer;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly ChangeFileNameContext _context;
    private readonly CompletionHeader _completionHeader;
    private readonly IDomainHandlers _domainHandlers;

    /// <summary>
    /// Empty until the plugin reports success; ChangeFileNameInProject unwraps it, so that step
    /// depends on ChangeNameResultHandler having stored a value first.
    /// </summary>
    private Option<ComponentFileNames> _newFileNames;

    public ChangeFileNameByComponentNameService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Domain.Project.Project> projectRepository,
        [InjectAgent(InjectingAgentType.Serializer)]IAgent projectSerializer,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        ChangeFileNameContext context,
        CompletionHeader completionHeader,
        IDomainHandlers domainHandlers) : base(errorHandler, logAgent)
    {
        _projectRepository = projectRepository;
        _projectSerializer = projectSerializer;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _context = context;
        _completionHeader = completionHeader;
        _domainHandlers = domainHandlers;

        // The plugin step is registered first because the project step needs the file name carried
        // by that step's reply.
        AddPivotingStep("ChangeFileNameInPlugin", ChangeFileNameInPlugin, null);
        AddRepeatableStep("ChangeFileNameInProject", ChangeFileNameInProject);
    }

    private Task ChangeFileNameInPlugin() =>
        _messageBus.Send(
            new ChangeFileNameByComponentNameCommand(
                _returnAddress.CreateSingleMessageChannel<PluginsBridge.Messages.CommandResults.ChangeFileNameByComponentNameResult>(ChangeNameResultHandler),
                _context.ComponentUId,
                _context.PluginUrn));

    private Task ChangeNameResultHandler(PluginsBridge.Messages.CommandResults.ChangeFileNameByComponentNameResult result) => result.Handle(ChangeFileNameInPluginOnSuccess, SagaFailure);

    private Task ChangeFileNameInPluginOnSuccess(Guid componentUId, string newFileName) =>
        Task.CompletedTask
            .Then(() => _newFileNames = ComponentFileNames.From(new[] { newFileName }))
            .Then(ContinueSaga);

    private Task ChangeFileNameInProject() =>
        _projectRepository.Send(new UpdateProject(option =>
            Task.CompletedTask
                .Then(() => option.Unwrap())
                .Peek(project => project.Execute(new ChangeComponentFileNames(_context.ComponentUId, _newFileNames.Unwrap())))
                .Then(project => _projectSerializer.Send(new ProjectSerializer.Serialize(project.CreateSnapshot(),
                    _ => _messageBus.Send(new NameMismatchWithFileNameFixedEvent(_context.ComponentUId))
                        .Then(() => _messageBus.Send(new ProjectSavedEvent())),
                    () => Task.CompletedTask))),
            _ => ContinueSaga(),
            SagaFailure,
            _domainHandlers.RegisterTransactionalHandler<ComponentRenamed>(Handle())));

    private Func<ComponentRenamed, Task> Handle() => ev => _messageBus.Send(Translator.To(ev));

    /// <summary>
    /// Both outcomes complete the header after sending the reply, so whoever waits on it is
    /// released on failure too.
    /// </summary>
    protected override Task OnSagaCompleted() =>
        _context.Header.ResultChannel.Send(ProjectTree.Messages.CommandResults.ChangeFileNameByComponentNameResult.AsSuccess()).Then(_completionHeader.Complete);
    protected override Task OnSagaFailed() =>
        _context.Header.ResultChannel.Send(ProjectTree.Messages.CommandResults.ChangeFileNameByComponentNameResult.AsFailure()).Then(_completionHeader.Complete);
}

/// <summary>
/// Carries one request's inputs: the component, the plugin that owns it, and where the final result
/// goes.
/// </summary>
public struct ChangeFileNameContext(Guid componentUId, Urn pluginUrn, ReturnAddressHeader<ProjectTree.Messages.CommandResults.ChangeFileNameByComponentNameResult> header)
{
    public Guid ComponentUId { get; } = componentUId;
    public Urn PluginUrn { get; } = pluginUrn;
    public ReturnAddressHeader<ProjectTree.Messages.CommandResults.ChangeFileNameByComponentNameResult> Header { get; } = header;
}
