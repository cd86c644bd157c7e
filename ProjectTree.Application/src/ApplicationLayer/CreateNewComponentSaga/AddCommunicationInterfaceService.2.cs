/*
 * Adds TCP server and UART communication interfaces to the loaded project and announces the
 * outcome on the message bus. Each public entry point first starts a project update. That update
 * resolves the target component on the project's first device target, executes the domain add
 * command and serializes a snapshot. The running update task is then handed to SendAddChildCommand
 * through a callback. Handlers for TcpServerAdded, UartAdded and MultipleUartUsageDetected are
 * registered together with each update and publish component-added, editor-tab and
 * multiple-UART-usage messages. HandleFailureResult publishes a not-added event and asks the
 * plugin to remove the component.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using FunctionalProgramming.Collections;
using MessageBus;
using PluginsBridge.Messages;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

internal sealed partial class AddCommunicationInterfaceService : IAddNewCommunicationInterfaceService
{
    /// <summary>
    /// Holds the single project that UpdateProject changes and that LoadSingleProject returns.
    /// </summary>
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    /// <summary>
    /// Queried by unique id to find the device target whose component the new interface is based
    /// on.
    /// </summary>
    private readonly IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> _deviceTargetRepository;
    /// <summary>
    /// Carries the saved, added, not-added and multiple-UART events as well as the editor-tab and
    /// remove commands.
    /// </summary>
    private readonly IMessageBus _messageBus;
    /// <summary>
    /// Serializer agent; receives a project snapshot after each add, together with a callback that
    /// publishes ProjectSavedEvent.
    /// </summary>
    private readonly IAgent _serializer;
    /// <summary>
    /// Builds the transactional handler sets that are attached to each UpdateProject.
    /// </summary>
    private readonly IDomainHandlers _domainHandlers;
    /// <summary>
    /// Used only by HandleFailureResult, to build a reply header whose channel discards the
    /// RemoveComponentResult.
    /// </summary>
    private readonly IReturnAddress _returnAddress;

    public AddCommunicationInterfaceService(
        IRepositoryAgent<Domain.Project.Project> projectRepository,
        IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> deviceTargetRepository,
        IMessageBus messageBus,
        [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer,
        IDomainHandlers domainHandlers,
        IReturnAddress returnAddress) =>
        (_projectRepository,
         _deviceTargetRepository,
         _messageBus,
         _serializer,
         _domainHandlers,
         _returnAddress) =
        (projectRepository,
         deviceTargetRepository,
         messageBus,
         serializer,
         domainHandlers,
         returnAddress);

    /// <summary>
    /// AddTcpServerToProject is called right away, so the project update is sent before
    /// SendAddChildCommand runs. Its task is wrapped in Some and returned to SendAddChildCommand by
    /// a callback that ignores its argument.
    /// </summary>
    public Task AddTcpServer(
        Guid componentUId,
        ImmutableArray<string> fileNames,
        string targetComponentId,
        string instanceName,
        Guid parentComponentUId,
        Guid deviceComponentUId,
        Urn pluginUrn) =>
        Prelude.Some(AddTcpServerToProject(componentUId, fileNames, targetComponentId, instanceName, parentComponentUId, deviceComponentUId, pluginUrn))
               .Tap(
                   handler =>
                       SendAddChildCommand(
                           new TcpServerComponent(componentUId),
                           componentUId,
                           parentComponentUId,
                           pluginUrn,
                           _ => handler))
               .Ignore();

    /// <summary>
    /// Same shape as AddTcpServer with UART types: the project update starts first, and its task is
    /// what the callback passed to SendAddChildCommand yields.
    /// </summary>
    public Task AddUartInterface(
        Guid componentUId,
        ImmutableArray<string> fileNames,
        string targetComponentId,
        string instanceName,
        Guid parentComponentUId,
        Guid deviceComponentUId,
        Urn pluginUrn) =>
        Prelude.Some(AddUartInterfaceToProject(componentUId, fileNames, targetComponentId, instanceName, parentComponentUId, deviceComponentUId, pluginUrn))
               .Tap(
                   handler =>
                       SendAddChildCommand(
                           new UartComponent(componentUId),
                           componentUId,
                           parentComponentUId,
                           pluginUrn,
                           _ => handler))
               .Ignore();

    /// <summary>
    /// Loads the single project, then the editor info of the given parent component. A missing
    /// project or a parent without editor info throws InvalidOperationException from inside the
    /// lambdas instead of yielding None.
    /// </summary>
    private Task<Option<ComponentEditorInfo>> LoadParentComponentEditorInfo(Guid parentComponentUId) =>
        _projectRepository
           .Ask<Project>(ProjectRepository.LoadSingleProject.Instance)
           .AsOption()
           .IfNone(() => throw new InvalidOperationException())
           .Bind(
                project =>
                    project
                       .FindComponentEditorInfo(parentComponentUId)
                       .IfNone(() => throw new InvalidOperationException()));

    /// <summary>
    /// Sends an UpdateProject whose function receives the optional current project and throws when
    /// there is none. Otherwise it loads the device target named by the first id in
    /// DeviceTargetUIds and looks up targetComponentId on it, throwing if either is missing. The
    /// new TcpServerInterface takes its display name and component id from that target component.
    /// Execute runs before CreateSnapshot so the serialized snapshot already contains the
    /// interface, and HandleTcpServerAdded is registered with the same update.
    /// </summary>
    private Task AddTcpServerToProject(
        Guid componentUId,
        ImmutableArray<string> fileNames,
        string targetComponentId,
        string instanceName,
        Guid parentComponentUId,
        Guid deviceComponentUId,
        Urn pluginUrn) =>
        _projectRepository.Send(
            new UpdateProject(
                option =>
                    option
                       .Match(
                            project =>
                                _deviceTargetRepository
                                   .Ask(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head))
                                   .AsOption()
                                   .IfNone(() => throw new InvalidOperationException())
                                   .Map(
                                        target =>
                                            target
                                               .FindComponentById(targetComponentId)
                                               .GetOrElse(() => throw new InvalidOperationException()))
                                   .Tap(
                                        component =>
                                            project
                                               .Execute(
                                                    new AddTcpServer(
                                                        new TcpServerInterface(
                                                            componentUId,
                                                            new ComponentEditorInfo(
                                                                pluginUrn,
                                                                component.GetDisplayName()),
                                                            instanceName,
                                                            component.Id,
                                                            ComponentFileNames.From(fileNames)),
                                                        deviceComponentUId,
                                                        parentComponentUId)))
                                   .Tap(
                                        _ =>
                                            _serializer
                                               .Send(
                                                    new ProjectSerializer.Serialize(
                                                        project.CreateSnapshot(),
                                                        () => _messageBus.Send(new ProjectSavedEvent())))),
                            () => throw new InvalidOperationException()),
                _domainHandlers
                   .RegisterTransactionalHandler<TcpServerAdded>(
                        HandleTcpServerAdded())));

    /// <summary>
    /// Same flow as AddTcpServerToProject but executes AddUartInterface. Its handler set chains
    /// HandleUartAdded with HandleMultipleUartUsageDetected, so both UartAdded and
    /// MultipleUartUsageDetected events from this update have handlers.
    /// </summary>
    private Task AddUartInterfaceToProject(
        Guid componentUId,
        ImmutableArray<string> fileNames,
        string targetComponentId,
        string instanceName,
        Guid parentComponentUId,
        Guid deviceComponentUId,
        Urn pluginUrn) =>
        _projectRepository.Send(
            new UpdateProject(
                option =>
                    option
                       .Match(
                            project =>
                                _deviceTargetRepository
                                   .Ask(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head))
                                   .AsOption()
                                   .IfNone(() => throw new InvalidOperationException())
                                   .Map(
                                        target =>
                                            target
                                               .FindComponentById(targetComponentId)
                                               .GetOrElse(() => throw new InvalidOperationException()))
                                   .Tap(
                                        component =>
                                            project
                                               .Execute(
                                                    new AddUartInterface(
                                                        new UartInterface(
                                                            componentUId,
                                                            new ComponentEditorInfo(pluginUrn, component.GetDisplayName()),
                                                            instanceName,
                                                            component.Id,
                                                            ComponentFileNames.From(fileNames)),
                                                        deviceComponentUId,
                                                        parentComponentUId)))
                                   .Tap(
                                        _ =>
                                            _serializer
                                               .Send(
                                                    new ProjectSerializer.Serialize(
                                                        project.CreateSnapshot(),
                                                        () => _messageBus.Send(new ProjectSavedEvent())))),
                            () => throw new InvalidOperationException()),
                _domainHandlers
                   .RegisterTransactionalHandler<UartAdded>(HandleUartAdded())
                   .AddTransactionalHandler(HandleMultipleUartUsageDetected(), _domainHandlers)));

    /// <summary>
    /// Publishes ComponentAddedEvent with a message-layer TcpServerComponent built from the event's
    /// id, name, display name and plugin URN. In parallel it asks for the component editor tab to
    /// open, and the returned task completes once both sends have completed.
    /// </summary>
    private Func<TcpServerAdded, Task> HandleTcpServerAdded() =>
        ev =>
            Task
                .WhenAll(
                     _messageBus
                        .Send(new ComponentAddedEvent(new ProjectTree.Messages.TcpServerComponent(ev.UniqueId, ev.Name, ev.Content.DisplayName, ev.Content.PluginUrn))),
                     _messageBus.Send(new BrariTix.Messages.Commands.OpenComponentEditorTabCommand(ev.Content.PluginUrn, ev.UniqueId)));

    /// <summary>
    /// UART counterpart of HandleTcpServerAdded: the same two concurrent sends, using a
    /// message-layer UartComponent.
    /// </summary>
    private Func<UartAdded, Task> HandleUartAdded() =>
        ev =>
            Task
                .WhenAll(
                     _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.UartComponent(ev.UniqueId, ev.Name, ev.Content.DisplayName, ev.Content.PluginUrn))),
                     _messageBus.Send(new BrariTix.Messages.Commands.OpenComponentEditorTabCommand(ev.Content.PluginUrn, ev.UniqueId)));

    /// <summary>
    /// Passes the domain event's UartComponents as they are into the message-level
    /// MultipleUartUsageDetectedEvent.
    /// </summary>
    private Func<MultipleUartUsageDetected, Task> HandleMultipleUartUsageDetected() =>
        ev => _messageBus.Send(
            new ProjectTree.Messages.Events.MultipleUartUsageDetectedEvent(ev.UartComponents));

    /// <summary>
    /// Publishes ComponentNotAddedEvent and at the same time sends RemoveComponentCommand to the
    /// plugin identified by pluginUrn. The command's reply header points to a single-message
    /// channel whose handler completes without using the RemoveComponentResult.
    /// </summary>
    private Task HandleFailureResult(Guid componentUId, Urn pluginUrn) =>
        Task.WhenAll(
            _messageBus.Send(new ProjectTree.Messages.Events.ComponentNotAddedEvent(componentUId)),
            _messageBus.Send(
                new RemoveComponentCommand(
                    componentUId,
                    _returnAddress
                       .CreateHeader(
                            _returnAddress
                               .CreateSingleMessageChannel(
                                    (RemoveComponentResult _) => Task.CompletedTask)),
                    pluginUrn)));
}
