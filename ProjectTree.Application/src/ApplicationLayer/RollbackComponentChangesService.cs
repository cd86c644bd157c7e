/*
 * Rolls back one component's changes through an extension or a plugin. For plugins, it then writes
 * the restored instance name back into the project. The pivoting step reads the plugin URN: a
 * non-empty namespace identifier routes to the extensions bridge, and otherwise the plugins bridge
 * gets the full URN. The reply callback records the route taken and, for plugins, the returned
 * component in fields that the repeatable update step reads. The result is reported once on the
 * context's return channel.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using MessageBus;
using PluginsBridge.Messages;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Messages.CommandResults;
using ExtensionsBridge.Messages.Commands;
using ExtensionsBridge.Messages.CommandResults;
using UniformResourceName;
using Domain = ProjectTree.Application.Domain.Project;
using Events = ProjectTree.Application.Domain.Events;
using ProjectMessages = ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer;
internal class RollbackComponentChangesService : Orchestrator
{
    private readonly RollbackComponentChangesContext _context;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IDomainHandlers _domainHandlers;
    /// <summary>
    /// Set only by a successful plugin reply; it supplies the unique id and name for the rename in
    /// the update step.
    /// </summary>
    private Option<PluginsBridge.Messages.ProjectComponent> _pluginComponentAfterRollback;
    /// <summary>
    /// True after a plugin rollback, false after an extension rollback; the update step unwraps it,
    /// so the rollback step has to run first.
    /// </summary>
    private Option<bool> _isPluginComponent;

    internal RollbackComponentChangesService(
        IAgent<Exception> errorHandler,
        IAgent<AgentModel.Contract.LogMessage> logAgent,
        RollbackComponentChangesContext context,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        IRepositoryAgent<Project> projectRepository,
        IDomainHandlers domainHandlers)
        : base(errorHandler, logAgent)
    {
        _context = context;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _projectRepository = projectRepository;
        _domainHandlers = domainHandlers;

        AddPivotingStep(nameof(RollbackComponentChanges), RollbackComponentChanges, default);
        AddRepeatableStep(nameof(UpdateProject), UpdateProject);
    }

    private Task RollbackComponentChanges()
    {
        Urn urnPlugin = _context.PluginUrn;
        // For example, a URN with an empty namespace identifier fails the Where filter and takes
        // the second, plugin branch.
        return Prelude
            .Some(urnPlugin.NamespaceIdentifier)
            .Where(nid => !nid.IsEmpty)
            .Match(
            nid =>
            {
                // An extension failure fails the saga. On success only the route flag is set, so
                // the update step skips its rename.
                return _messageBus.Send(new ExtensionsBridge.Messages.Commands.RollbackComponentChangesCommand(
                _returnAddress.CreateSingleMessageChannel<ExtensionsBridge.Messages.CommandResults.RollbackComponentChangesResult>(
                r => r.IsFailure
                ? SagaFailure()
                : Task.CompletedTask
                    .Then(() => _isPluginComponent = false)
                    .Then(ContinueSaga)),
                nid,
                _context.ComponentUId));
            },
            () =>
            {
                // The returned component is stored before the flag and before continuing, so the
                // update step finds both set.
                return _messageBus.Send(new PluginsBridge.Messages.Commands.RollbackComponentChangesCommand(
                    _returnAddress.CreateSingleMessageChannel<PluginsBridge.Messages.CommandResults.RollbackComponentChangesResult>(
                    r => r.Handle(
                        component => Task.CompletedTask
                            .Then(() => _pluginComponentAfterRollback = component)
                            .Then(() => _isPluginComponent = true)
                            .Then(ContinueSaga),
                        SagaFailure)),
                    _context.ComponentUId,
                    _context.PluginUrn));
            });
    }

    private Task UpdateProject()
    {
        // Where turns the route flag into an option: true runs the rename below, and false goes
        // straight to ContinueSaga.
        return Prelude
            .Some()
            .Where(_ => _isPluginComponent.Unwrap())
            .Match(
            c =>
            {
                // A true flag with no stored component throws InvalidOperationException instead of
                // renaming.
                return
                    _pluginComponentAfterRollback
                        .ThrowIfNone<InvalidOperationException>()
                        .Tap(component =>
                        {
                            // Only program, function block and function components yield a name;
                            // any other type gives None and the saga just continues.
                            Option<string> componentInstanceName =
                                component switch
                                {
                                    PluginsBridge.Messages.ProgramComponent programComponent => Prelude.Some(programComponent.Name),
                                    PluginsBridge.Messages.FunctionBlockComponent functionBlockComponent => Prelude.Some(functionBlockComponent.Name),
                                    PluginsBridge.Messages.FunctionComponent functionComponent => Prelude.Some(functionComponent.Name),
                                    _ => Prelude.None
                                };

                            // The update unwraps the loaded project and executes
                            // ChangeComponentInstanceName with the component's id and name. Events
                            // raised in that transaction go onto the bus: a program linked to at
                            // least one task sends ProgramStateChangedEvent with true, and one
                            // unlinked from all tasks sends it with false.
                            return componentInstanceName.Match(
                                name => _projectRepository.Send(new UpdateProject(
                                    projectOption =>
                                        projectOption
                                        .Unwrap()
                                        .AsTask()
                                        .Then(project => project
                                        .Execute(new ChangeComponentInstanceName(component.UniqueId, name))),
                                    _ => ContinueSaga(),
                                    SagaFailure,
                                    _domainHandlers
                                        .RegisterTransactionalHandler<Events.ComponentRenamed>( ev =>
                                            _messageBus.Send(
                                                Translator.To(ev)))
                                        .AddTransactionalHandler<Events.ComponentInstanceNameChanged>( ev =>
                                            _messageBus.Send(
                                                new ProjectMessages.ComponentInstanceNameChangedEvent(ev.ComponentUId, ev.InstanceName)),
                                            _domainHandlers)
                                        .AddTransactionalHandler<Events.ProgramLinkedToAtLeastOneTask>( ev =>
                                            _messageBus.Send(
                                                new ProjectMessages.ProgramStateChangedEvent(ev.ProgramComponentUId, true)),
                                            _domainHandlers)
                                        .AddTransactionalHandler<Events.ProgramUnlinkedFromAllTasks>( ev =>
                                            _messageBus.Send(
                                                new ProjectMessages.ProgramStateChangedEvent(ev.ProgramComponentUId, false)),
                                            _domainHandlers)))
                                ,

                                ContinueSaga);
                        });
            },
            ContinueSaga);
    }

    /// <summary>
    /// Both outcomes send exactly one result before completing the header.
    /// </summary>
    protected override Task OnSagaCompleted()
    {
        return _context.ReturnChannel.Send(ProjectTree.Messages.CommandResults.RollbackComponentChangesResult.AsSuccess())
            .Then(() => _context.CompletionHeader.Complete());
    }

    protected override Task OnSagaFailed()
    {
        return _context.ReturnChannel.Send(ProjectTree.Messages.CommandResults.RollbackComponentChangesResult.AsFailure())
            .Then(() => _context.CompletionHeader.Complete());
    }
}
