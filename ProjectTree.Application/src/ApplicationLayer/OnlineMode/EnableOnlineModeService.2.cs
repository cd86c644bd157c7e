/*
 * Drives a chain of message requests to put the device online. It loads the single project, asks
 * for a project revision built from the project's components, then sends an enable-online-mode
 * command with that revision and the project's program names. Each request gets its own
 * single-message reply channel, so each step runs only when the previous reply arrives. On success
 * it publishes an enabled event, plus a forced-variables event when the device reports forced
 * variables.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using AgentModel;
using AgentModel.Contract;
using DeviceCommunication.Messages.CommandResults;
using DeviceCommunication.Messages.Commands;
using FunctionalProgramming;
using MessageBus;
using JalmenexAlta.Messages.Commands;
using ProjectBuilding.Messages;
using ProjectBuilding.Messages.CommandResults;
using ProjectBuilding.Messages.Commands;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages.OnlineMode;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer.OnlineMode;

internal sealed partial class EnableOnlineModeService : BaseAgent
{
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    private readonly IMessageBus _messageBus;
    /// <summary>
    /// Builds the reply headers and one-shot reply channels used by every command sent here.
    /// </summary>
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent<Exception> _errorHandler;

    public EnableOnlineModeService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Domain.Project.Project> projectRepository,
        IMessageBus messageBus,
        IReturnAddress returnAddress)
        : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _projectRepository = projectRepository;
        _messageBus = messageBus;
        _returnAddress = returnAddress;

        // Incoming EnableOnlineMode messages are routed to Handle through the base agent's
        // dispatch.
        RegisterHandler<EnableOnlineMode>(Handle);
    }

    /// <summary>
    /// Throws InvalidOperationException when the repository returns no project. A failed revision
    /// result ends the chain through the completed task, while a failed EnableOnlineModeResult goes
    /// to ShowError. Where sits after the first Tap, so the enabled event is sent on every success
    /// and the forced-variables event only when IsForcedVariablesExist is true.
    /// </summary>
    private Task<Option<Domain.Project.Project>> GenerateRevision() =>
        _projectRepository.Ask<Domain.Project.Project>(LoadSingleProject.Instance)
            .AsOption()
            .IfNone(() => throw new InvalidOperationException())
            .Tap(project => _messageBus.Send(new GenerateProjectRevisionCommand(
                _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<GenerateProjectRevisionResult>(
                    result => result.Handle(
                        revision => Prelude.Some(project)
                            .Map(p => p.GetAllProgramNames())
                            .Map(programNames => _messageBus.Send(new EnableOnlineModeCommand(
                                _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<EnableOnlineModeResult>(
                                    r => r.Handle(
                                        () => Prelude.Some(Unit.Default)
                                            .Tap(_ => _messageBus.Send(new DeviceOnlineModeEnabledEvent()))
                                            .Where(_ => r.IsForcedVariablesExist)
                                            .Tap(_ => _messageBus.Send(new ForcedOnlineVariablesDiscoveredEvent())),
                                        ShowError))),
                                project.UniqueId, revision,
                                ImmutableCollectionsMarshal.AsImmutableArray(programNames.ToArray()))))
                            .Unwrap(),
                        () => Task.CompletedTask))),
                ImmutableCollectionsMarshal.AsImmutableArray(project.Build()
                    .Select(Translator.ToProjectComponent)
                    .ToArray()))));

    /// <summary>
    /// Warnings become a message view with a warning icon, and anything else becomes a
    /// notification; both carry the error's message and header.
    /// </summary>
    private Task ShowError(ErrorData errorData) =>
        _messageBus.Send(errorData.IsWarning
            ? new ShowMessageViewCommand(errorData.Message, MessageIcon.Warning, errorData.Header)
            : (Message)new ShowNotificationCommand(errorData.Message, errorData.Header));
}
