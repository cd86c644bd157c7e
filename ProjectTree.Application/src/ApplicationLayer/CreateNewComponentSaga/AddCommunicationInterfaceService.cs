/*
 * Adds a communication interface to the project in two coordinated parts: a domain command that
 * updates and saves the project, and a plugin-side add-child command. Each public method hands
 * the project update to SendAddChildCommand as a callback, which starts it only once the plugin has
 * taken the interface, so a refusal leaves the project unchanged. The update finds the target
 * component in the project's device target, executes the matching domain command and serializes a
 * snapshot. A domain-event handler registered with the update reacts to
 * the resulting Added event by publishing ComponentAddedEvent and opening the editor. Reply
 * channels created through the return address discard their results.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using JalmenexAlta.Messages;
using JalmenexAlta.Messages.Commands;
using JalmenexAlta.Messages.CommandResults;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Events.ModbusSlave;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Serial;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Domain.Project.ModbusSlave;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Application.Messages.ProjectSerializer;
using ProjectTree.Messages.Events;
using UniformResourceName;
using System.Collections.Immutable;
using ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;
using static FunctionalProgramming.Prelude;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

internal sealed partial class AddCommunicationInterfaceService : IAddCommunicationInterfaceService
{
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepository;
    private readonly IMessageBus _messageBus;
    /// <summary>
    /// Agent that writes project snapshots. It is injected by the Serializer agent type, and its
    /// save callback publishes ProjectSavedEvent.
    /// </summary>
    private readonly IAgent _serializer;
    /// <summary>
    /// Registers handlers for domain events raised while a project command executes; each add
    /// method registers its own.
    /// </summary>
    private readonly IDomainHandlers _domainHandlers;
    /// <summary>
    /// Creates one-shot reply channels and headers for commands sent over the bus.
    /// </summary>
    private readonly IReturnAddress _returnAddress;

    public AddCommunicationInterfaceService(
        IRepositoryAgent<Project> projectRepository,
        IRepositoryAgent<DeviceTarget> deviceTargetRepository,
        IMessageBus messageBus,
        [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer,
        IDomainHandlers domainHandlers,
        IReturnAddress returnAddress)
    {
        _projectRepository = projectRepository;
        _deviceTargetRepository = deviceTargetRepository;
        _messageBus = messageBus;
        _serializer = serializer;
        _domainHandlers = domainHandlers;
        _returnAddress = returnAddress;
    }

    public Task AddTcpServer(Guid componentUId, ImmutableArray<string> fileNames,
        string targetComponentId, string instanceName, Guid parentComponentUId, Guid deviceComponentUId, Urn pluginUrn)
    {
        // The project update is passed in through a callback that ignores its argument, so it
        // begins only after the plugin has taken the interface.
        return Some(() => AddTcpServerToProject(componentUId, fileNames, targetComponentId, instanceName, parentComponentUId, deviceComponentUId, pluginUrn))
            .Tap(handler => SendAddChildCommand(new TcpServerComponent(componentUId), componentUId, parentComponentUId, pluginUrn, _ => handler()))
            .Ignore();
    }

    public Task AddUartInterface(Guid componentUId, ImmutableArray<string> fileNames,
        string targetComponentId, string instanceName, Guid parentComponentUId, Guid deviceComponentUId, Urn pluginUrn)
    {
        // Same ordering as AddTcpServer: the project update begins after the plugin-side
        // UartComponent has been taken.
        return Some(() => AddUartInterfaceToProject(componentUId, fileNames, targetComponentId, instanceName, parentComponentUId, deviceComponentUId, pluginUrn))
            .Tap(handler => SendAddChildCommand(new UartComponent(componentUId), componentUId, parentComponentUId, pluginUrn, _ => handler()))
            .Ignore();
    }

    public Task AddSerialUartInterface(Guid componentUId, ImmutableArray<string> fileNames, string targetComponentId,
        string instanceName, Guid parentComponentUId, Guid deviceComponentUId, Urn pluginUrn,
        FList<string> targetConnectionGroups)
    {
        // Same flow as AddTcpServer, but the plugin-side component is the Modbus master serial
        // UartComponent, and the target connection groups go into the domain command.
        return Some(() => AddSerialUartInterfaceToProject(componentUId, fileNames, targetComponentId, instanceName,
                parentComponentUId, deviceComponentUId, pluginUrn, targetConnectionGroups))
            .Tap(handler => SendAddChildCommand(new PluginsBridge.Messages.ModbusMaster.Serial.UartComponent(componentUId), componentUId, parentComponentUId,
                pluginUrn, _ => handler()))
            .Ignore();
    }

    /// <summary>
    /// Asks the parent component's plugin to take the new interface; onAdded runs only after it
    /// answers with success. A failed answer asks the interface's own plugin (pluginUrn) to remove
    /// the component. The returned task ends with the answer and fails on a failed one, so the
    /// caller can report the outcome.
    /// </summary>
    private Task SendAddChildCommand(ProjectComponent child, Guid componentUId, Guid parentComponentUId, Urn pluginUrn,
        Func<Unit, Task> onAdded)
    {
        var answered = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        return LoadParentComponentEditorInfo(parentComponentUId)
            .Then(parentEditorInfo => _messageBus.Send(new AddChildComponentCommand(
                _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<AddChildComponentResult>(r =>
                    (r.IsFailure
                        ? HandleFailureResult(componentUId, pluginUrn)
                            .Then(() => answered.TrySetException(new InvalidOperationException($"The parent did not take the interface {componentUId}.")))
                        : onAdded(Unit.Default).Then(() => answered.TrySetResult()))
                    .ForwardExceptions(error => Task.FromResult(answered.TrySetException(error))))),
                parentComponentUId,
                child,
                parentEditorInfo.Unwrap().PluginUrn)))
            .Then(() => answered.Task);
    }

    /// <summary>
    /// Loads the project and returns the parent's editor info. It throws InvalidOperationException
    /// when no project is loaded or when the project holds no editor info for the given parent UId.
    /// </summary>
    private Task<Option<ComponentEditorInfo>> LoadParentComponentEditorInfo(Guid parentComponentUId)
    {
        return _projectRepository.Ask<Project>(LoadSingleProject.Instance)
            .Then(project => project ?? throw new InvalidOperationException())
            .Then(project => project.FindComponentEditorInfo(parentComponentUId).ThrowIfNone<InvalidOperationException>());
    }

    private Task AddTcpServerToProject(Guid componentUId, ImmutableArray<string> fileNames, string targetComponentId,
        string instanceName, Guid parentComponentUId, Guid deviceComponentUId, Urn pluginUrn)
    {
        // The TcpServerAdded handler is registered while the arguments are evaluated, before
        // AddInterfaceToProject sends the update, so the event raised by Execute can reach it.
        return AddInterfaceToProject(targetComponentId, (project, component) =>
            {
                // Editor info pairs the plugin URN with the target component's display name, and
                // the new interface refers to the target component by its Id.
                project.Execute(new AddTcpServer(
                    new TcpServerInterface(componentUId,
                        new ComponentEditorInfo(pluginUrn, component.GetDisplayName()), instanceName, component.Id,
                        ComponentFileNames.From(fileNames)),
                    deviceComponentUId, parentComponentUId));
            },
            _domainHandlers.RegisterTransactionalHandler<TcpServerAdded>(HandleTcpServerAdded()));
    }

    private Task AddUartInterfaceToProject(Guid componentUId, ImmutableArray<string> fileNames,
        string targetComponentId, string instanceName, Guid parentComponentUId, Guid deviceComponentUId, Urn pluginUrn)
    {
        return AddInterfaceToProject(targetComponentId, (project, component) =>
            {
                project.Execute(new AddUartInterface(
                    new UartInterface(componentUId, new ComponentEditorInfo(pluginUrn, component.GetDisplayName()),
                        instanceName, component.Id, ComponentFileNames.From(fileNames)),
                    deviceComponentUId, parentComponentUId));
            },
            _domainHandlers.RegisterTransactionalHandler<UartAdded>(HandleUartAdded())
            .AddTransactionalHandler(HandleMultipleUartUsageDetected(), _domainHandlers));
    }

    private Task AddSerialUartInterfaceToProject(Guid componentUId, ImmutableArray<string> fileNames,
        string targetComponentId, string instanceName,
        Guid parentComponentUId, Guid deviceComponentUId, Urn pluginUrn, FList<string> targetConnectionGroups)
    {
        return AddInterfaceToProject(targetComponentId, (project, component) =>
            {
                // Unlike the other two commands, AddUart takes the device UId first and also
                // receives the target connection groups.
                project.Execute(new AddUart(deviceComponentUId,
                    new ProjectTree.Application.Domain.Project.ModbusMaster.Serial.UartInterface(componentUId,
                        new ComponentEditorInfo(pluginUrn, component.GetDisplayName()), instanceName, component.Id,
                        ComponentFileNames.From(fileNames)), parentComponentUId, targetConnectionGroups));
            },
            _domainHandlers.RegisterTransactionalHandler<ProjectTree.Application.Domain.Events.ModbusMaster.Serial.UartAdded>(HandleSerialUartAdded())
        );
    }

    /// <summary>
    /// Wraps executeCommand in an UpdateProject message. The two further callbacks passed with it
    /// do nothing, and handler travels with the update.
    /// </summary>
    private Task AddInterfaceToProject(string targetComponentId, Action<Project, Component> executeCommand,
        DomainEventHandler handler)
    {
        return _projectRepository.Send(
            new UpdateProject(
                option => option.Match(
                    project =>
                        _deviceTargetRepository.Ask<Option<DeviceTarget>>(new LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head))
                            .GetOrElse(() => throw new InvalidOperationException())
                            .Then(target => target.FindComponentById(targetComponentId).ThrowIfNone<InvalidOperationException>())
                            .Tap(component => executeCommand(project, component))
                            .Then(_ => _serializer.Send(new Serialize(project.CreateSnapshot(), _ => _messageBus.Send(new ProjectSavedEvent()), null))),
                    () => throw new InvalidOperationException()),
                _ => Task.CompletedTask,
                () => Task.CompletedTask,
                handler));
    }

    private Func<TcpServerAdded, Task> HandleTcpServerAdded()
    {
        // Publishing ComponentAddedEvent and opening the editor start together, and the returned
        // task completes when both do.
        return ev =>
            Task.WhenAll(
                _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.TcpServerComponent(ev.UniqueId, ev.Name,
                    ev.Content.DisplayName, ev.Content.PluginUrn))),
                OpenEditor(ev.Content.PluginUrn, ev.UniqueId));
    }

    private Func<UartAdded, Task> HandleUartAdded()
    {
        return ev =>
            Task.WhenAll(
                _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.UartComponent(ev.UniqueId, ev.Name,
                    ev.Content.DisplayName, ev.Content.PluginUrn))),
                OpenEditor(ev.Content.PluginUrn, ev.UniqueId));
    }

    private Func<ProjectTree.Application.Domain.Events.ModbusMaster.Serial.UartAdded, Task> HandleSerialUartAdded()
    {
        // The message component comes from the domain UART's To() conversion rather than being
        // built field by field as in the other two handlers.
        return ev =>
            Task.WhenAll(
                _messageBus.Send(new ComponentAddedEvent(ev.Uart.To())),
                OpenEditor(ev.Uart.EditorInfo.PluginUrn, ev.Uart.UniqueId));
    }
    
    private Func<MultipleUartUsageDetected, Task> HandleMultipleUartUsageDetected()
    {
        // Republishes the event's UartComponents on the bus as a MultipleUartUsageDetectedEvent.
        return ev =>
            _messageBus.Send(new MultipleUartUsageDetectedEvent(ev.UartComponents));
    }

    private Task HandleFailureResult(Guid componentUId, Urn pluginUrn)
    {
        // Asks the plugin identified by pluginUrn to remove the component. The reply header
        // carries a single-message channel whose RemoveComponentResult is discarded.
        return _messageBus.Send(new RemoveComponentCommand(componentUId,
            _returnAddress.CreateHeader<RemoveComponentResult>(
                _returnAddress.CreateSingleMessageChannel<RemoveComponentResult>(_ => Task.CompletedTask)),
            pluginUrn));
    }

    private Task OpenEditor(Urn pluginUrn, Guid componentUId)
    {
        // Sends the open command with a one-shot reply channel that discards the
        // OpenComponentEditorTabResult.
        return Some(_returnAddress.CreateSingleMessageChannel<OpenComponentEditorTabResult>(_ => Task.CompletedTask))
            .Tap(returnChannel => _messageBus.Send(
                new OpenComponentEditorTabCommand(returnChannel, pluginUrn, componentUId)))
            .Ignore();
    }
}
