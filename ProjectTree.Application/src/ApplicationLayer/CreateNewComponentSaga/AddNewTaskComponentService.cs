/*
 * Adds a task component to the open project within a single project-repository update, once the
 * task manager plugin has taken the new task. The project's first device target is loaded, the
 * named target component's only connector becomes a program-link port, and a TaskComponent built
 * from that port is added by command. After that it
 * publishes a component-added event, requests the component's editor tab through a one-shot return
 * channel, and sends a project snapshot to the serializer, which announces the save when it
 * succeeds. Other helpers send a remove command for a failed component and forward storage-path
 * changes to the dispatcher as source-directory updates.
 */
using AgentModel;
using FunctionalProgramming;
using PluginsBridge.Messages;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;
using UniformResourceName;
using CommandContract = PluginsBridge.Messages.CommandResults;
using OwenAltaCommandContract = OwenAlta.Messages.CommandResults;
using OwenAltaCommand = OwenAlta.Messages.Commands;
using MessageBus;
using DeviceTargetDomain = ProjectTree.Application.Domain.DeviceTarget;
using System.Collections.Immutable;
using AgentModel.Contract;
using ProjectTree.Application.Domain.Events;
using Command = PluginsBridge.Messages.Commands;
using ProgramLink = ProjectTree.Application.Domain.Project.ProgramLink;
using DeviceTargetRepository = ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectSerializer = ProjectTree.Application.Messages.ProjectSerializer;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

/// <summary>
/// Keeps no per-call state; each method builds its own messages from the injected collaborators.
/// </summary>
internal class AddNewTaskComponentService : IAddNewTaskComponentService
{
    private readonly IRepositoryAgent<ProjectTree.Application.Domain.Project.Project> _projectRepo;
    private readonly IRepositoryAgent<DeviceTargetDomain.DeviceTarget> _deviceTargetRepository;
    private readonly IMessageBus _messageBus;
    private readonly ICreatePortService _createPortService;
    /// <summary>
    /// Agent chosen by the Serializer injection key; it receives the ProjectSerializer.Serialize
    /// message after a task is added.
    /// </summary>
    private readonly IAgent _serializer;
    private readonly IReturnAddress _returnAddress;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IAgent<IFortProxyMessage> _fortDispatcher;

    public AddNewTaskComponentService(
        IRepositoryAgent<ProjectTree.Application.Domain.Project.Project> projectRepo,
        IRepositoryAgent<DeviceTargetDomain.DeviceTarget> deviceTargetRepository,
        IMessageBus messageBus,
        [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer,
        ICreatePortService createPortService,
        IReturnAddress returnAddress,
        IDomainHandlers domainHandlers,
        IAgent<IFortProxyMessage> fortDispatcher)
    {
        _projectRepo = projectRepo;
        _deviceTargetRepository = deviceTargetRepository;
        _messageBus = messageBus;
        _serializer = serializer;
        _createPortService = createPortService;
        _returnAddress = returnAddress;
        _domainHandlers = domainHandlers;
        _fortDispatcher = fortDispatcher;
    }

    /// <summary>
    /// Entry point: the task manager plugin first takes the new task under parentComponentUId, and
    /// the project is changed only after it answers with success. A failed answer asks the task's
    /// own plugin to remove the component, so the project stays unchanged. The returned task ends
    /// with the answer and fails on a failed one, so the caller can report the outcome.
    /// </summary>
    public Task AddCyclicTask(Guid componentUId, ImmutableArray<string> fileNames, string targetComponentId,
        string instanceName, Guid parentComponentUId, Urn pluginUrn)
    {
        var answered = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        return _messageBus.Send(new Command.AddChildComponentCommand(
                _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<CommandContract.AddChildComponentResult>(r =>
                    (r.IsFailure
                        ? HandleFailureResult(componentUId, pluginUrn)
                            .Then(() => answered.TrySetException(new InvalidOperationException($"The task manager did not take the task {componentUId}.")))
                        : AddTaskToProject(componentUId, fileNames, targetComponentId, instanceName, pluginUrn,
                                _domainHandlers.RegisterTransactionalHandler(HandleComponentStoragePathsChanged()))
                            .Then(() => answered.TrySetResult()))
                    .ForwardExceptions(error => Task.FromResult(answered.TrySetException(error))))),
                parentComponentUId,
                new CyclicTaskComponent(componentUId, FList<PluginsBridge.Messages.ProgramLink>.Empty),
                TaskManagerComponent.PluginUrn))
            .Then(() => answered.Task);
    }

    /// <summary>
    /// Takes the new component's id, file names, target component id, instance name and editor
    /// plugin; handler is passed unchanged as the last argument of UpdateProject.
    /// </summary>
    private Task AddTaskToProject(
        Guid componentUId,
        ImmutableArray<string> fileNames,
        string targetComponentId,
        string instanceName,
        Urn pluginUrn,
        DomainEventHandler handler)
    {
        // The whole chain runs inside the UpdateProject callback, which receives the project as an
        // option; if no project is open, an InvalidOperationException is thrown. The two trailing
        // lambdas are callbacks that do nothing.
        return _projectRepo.Send(new UpdateProject(
            option => option.ThrowIfNone<InvalidOperationException>().Map(project =>
            {
                // Only the first device-target id (Head) is used, so a project listing several
                // targets gets the task bound to the first one. If the load returns none, an
                // InvalidOperationException is thrown.
                return _deviceTargetRepository.Ask<Option<DeviceTargetDomain.DeviceTarget>>(
                        new DeviceTargetRepository.LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head))
                    .GetOrElse(() => throw new InvalidOperationException())
                    .Then(deviceTarget =>
                    {
                        // Looks the component up by its string id on the loaded device target; an
                        // unknown id throws InvalidOperationException.
                        return deviceTarget
                            .FindComponentById(targetComponentId)
                            .ThrowIfNone<InvalidOperationException>()
                            .Tap(targetComponent =>
                            {
                                // Requires exactly one connector. With none, SingleOrDefault gives
                                // the default value, which becomes None and is thrown. With two or
                                // more, SingleOrDefault itself throws InvalidOperationException.
                                targetComponent.Connectors
                                    .SingleOrDefault()
                                    .AsOption()
                                    .ThrowIfNone<InvalidOperationException>()
                                    .Map(connector =>
                                    {
                                        // The port is created from the connector together with its
                                        // device target. The editor info pairs the plugin urn with
                                        // the target component's display name, and the target's Id
                                        // is stored on the new task.
                                        return Prelude.Some(ProgramLinkPort.From(_createPortService.CreateByConnector<ProgramLink, ProgramLink>(connector, deviceTarget)))
                                            .Map(port => new TaskComponent(componentUId,
                                                port,
                                                new ComponentEditorInfo(pluginUrn,
                                                    targetComponent.GetDisplayName()),
                                                instanceName,
                                                targetComponent.Id,
                                                ComponentFileNames.From(fileNames)))
                                            .Tap(taskComponent =>
                                            {
                                                // AddTask runs before the event, the editor request
                                                // and serialization, so the snapshot and the saved
                                                // project already contain the new task.
                                                project.Execute(new AddTask(taskComponent));
                                            })
                                            .Tap(taskComponent => Task.WhenAll(
                                                _messageBus.Send(new
                                                    ComponentAddedEvent(taskComponent.CreateSnapshot().To())),
                                                _returnAddress.CreateSingleMessageChannel<
                                                        OwenAltaCommandContract.OpenComponentEditorTabResult>(
                                                        _ => Task.CompletedTask)
                                                    .Some()
                                                    .Tap(returnChannel => _messageBus.Send(
                                                        new OwenAltaCommand.OpenComponentEditorTabCommand(returnChannel,
                                                            taskComponent.Content.PluginUrn,
                                                            taskComponent.UniqueId)))))
                                            .Tap(_ => _serializer.Send(new ProjectSerializer.Serialize(project.CreateSnapshot(),
                                                _ => _messageBus.Send(new ProjectSavedEvent()),
                                                () => Task.CompletedTask)))
                                            .Ignore();
                                    });
                            });
                    });
            }),
            _ => Task.CompletedTask,
            () => Task.CompletedTask,
            handler
        ));
    }

    /// <summary>
    /// Asks for the component to be removed under its plugin urn. The reply goes to a one-shot
    /// channel whose handler ignores the RemoveComponentResult, so the removal's outcome is never
    /// acted on.
    /// </summary>
    private Task HandleFailureResult(Guid componentUId, Urn pluginUrn)
    {
        return _messageBus.Send(new Command.RemoveComponentCommand(
            componentUId,
            _returnAddress.CreateHeader<CommandContract.RemoveComponentResult>(
                _returnAddress.CreateSingleMessageChannel<CommandContract.RemoveComponentResult>(
                    _ => Task.CompletedTask)),
            pluginUrn
        ));
    }

    private Func<ComponentStoragePathsChanged, Task> HandleComponentStoragePathsChanged()
    {
        // Returns a delegate. Each event it receives forwards the event's storage paths and
        // project directory to the dispatcher agent as an UpdateSourceDirectories message with
        // no-op callbacks.
        return ev => _fortDispatcher.Send(
            new UpdateSourceDirectories(
                ev.StoragePaths,
                ev.ProjectDirectoryPath,
                _ => Task.CompletedTask,
                () => Task.CompletedTask
            )
        );
    }
}
