/*
 * Adds Modbus slave, Modbus master and Modbus slave-device components to the stored project by
 * sending an update function to the project repository agent. Each update loads the device target
 * named first in the project's metadata and finds the target component by its id. It then runs the
 * matching domain command on the project and passes a snapshot to the serializer agent, whose
 * completion callback publishes a project-saved event. With each update a transactional handler is
 * registered for the domain event the command raises; that handler publishes a component-added
 * event and asks for the component's editor tab. A missing project, device target, component or
 * connector ends the update with an InvalidOperationException.
 */
namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

using FunctionalProgramming;
using MessageBus;
using Ninject;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ProjectBuilding.Messages.Commands;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages;
using ProjectTree.Messages.Events;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using JalmenexAlta.Messages.Commands;
using UniformResourceName;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using AgentModel;
using AgentModel.Contract;

internal sealed class AddNewCommunicationComponentService : IAddNewCommunicationComponentService {
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepository;
    private readonly IMessageBus _messageBus;
    /// <summary>
    /// Injected with the serializer qualifier; it receives Serialize messages that carry a project
    /// snapshot and a callback to run once saving is done.
    /// </summary>
    private readonly IAgent _serializer;
    /// <summary>
    /// Builds the communication port for slave and master components; slave devices get no port.
    /// </summary>
    private readonly ICreatePortService _createPortService;
    /// <summary>
    /// Supplies the transactional handler registration sent with each UpdateProject, so the domain
    /// event raised by the command reaches the matching Handle method.
    /// </summary>
    private readonly IDomainHandlers _domainHandlers;
    /// <summary>
    /// Builds the reply header for the remove-component command sent by HandleFailureResult.
    /// </summary>
    private readonly IReturnAddress _returnAddress;

    public AddNewCommunicationComponentService(
        IRepositoryAgent<Project> projectRepository,
        IRepositoryAgent<DeviceTarget> deviceTargetRepository,
        IMessageBus messageBus,
        [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer,
        ICreatePortService createPortService,
        IDomainHandlers domainHandlers, IReturnAddress returnAddress) {
        _projectRepository = projectRepository;
        _deviceTargetRepository = deviceTargetRepository;
        _messageBus = messageBus;
        _serializer = serializer;
        _createPortService = createPortService;
        _domainHandlers = domainHandlers;
        _returnAddress = returnAddress;
    }

    /// <summary>
    /// The returned task is the send of the update to the project repository. The project's
    /// modification name, looked up by deviceComponentUId, feeds the port of the new slave, and
    /// deviceComponentUId is also handed to the AddModbusSlave command.
    /// </summary>
    public Task AddModbusSlave(
        Guid componentUId,
        ImmutableArray<string> fileNames,
        string targetComponentId,
        string instanceName,
        Guid parentComponentUId,
        Guid deviceComponentUId, Urn pluginUrn) {
        // The Tap steps run in order, so serialization starts only after the command has changed
        // the project. ProjectSavedEvent goes out only from the serializer's callback, not when
        // this method returns. Loading by Head assumes the project lists at least one device
        // target.
        return _projectRepository.Send(
            new UpdateProject(option => option.Match(
                    project => _deviceTargetRepository.Ask(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head)).AsOption()
                        .IfNone(() => throw new InvalidOperationException())
                        .Map(target => (target, target.FindComponentById(targetComponentId).GetOrElse(() => throw new InvalidOperationException())))
                        .Tap(tuple => project.Execute(new AddModbusSlave(deviceComponentUId, CreateModbusSlaveComponent(componentUId, fileNames, tuple.Item2
                            , instanceName, tuple.Item1, project.GetDeviceModificationNameBy(deviceComponentUId), pluginUrn))))
                        .Tap(c => _serializer.Send(new ProjectSerializer.Serialize(project.CreateSnapshot(), () => _messageBus.Send(new ProjectSavedEvent())))),
                    () => throw new InvalidOperationException()),
                _domainHandlers.RegisterTransactionalHandler(
                    HandleModbusSlaveAdded())));
    }

    /// <summary>
    /// Follows the same pipeline as AddModbusSlave, but needs no modification name because the port
    /// is built from the target component's connector instead.
    /// </summary>
    public Task AddModbusMaster(
        Guid componentUId,
        ImmutableArray<string> fileNames,
        string targetComponentId,
        string instanceName,
        Guid parentComponentUId,
        Guid deviceComponentUId, Urn pluginUrn) {
        // The registered handler reacts to ModbusMasterAdded, so it fires only if executing
        // AddModbusMaster raises that event within the transaction.
        return _projectRepository.Send(new UpdateProject(
                option => option.Match(
                        project => _deviceTargetRepository.Ask(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head)).AsOption()
                            .IfNone(() => throw new InvalidOperationException())
                            .Map(target => (target, target.FindComponentById(targetComponentId).GetOrElse(() => throw new InvalidOperationException())))
                            .Tap(tuple => project.Execute(new AddModbusMaster(deviceComponentUId, CreateModbusMasterComponent(componentUId, fileNames, tuple.Item2
                                , instanceName, tuple.Item1, pluginUrn))))
                            .Tap(c => _serializer.Send(new ProjectSerializer.Serialize(project.CreateSnapshot(), () => _messageBus.Send(new ProjectSavedEvent()))))
                        ,
                        () => throw new InvalidOperationException()),
                _domainHandlers.RegisterTransactionalHandler(
                    HandleModbusMasterAdded())));
    }

    /// <summary>
    /// Translates the domain event into a message component for the tree. MaxCount becomes a
    /// nullable int: an option holding 4 gives 4, and an empty option gives null. The two sends run
    /// concurrently, and the returned task faults if either one fails.
    /// </summary>
    private Func<ModbusSlaveAdded, Task> HandleModbusSlaveAdded() {
        return ev => Task.WhenAll(
            _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.ModbusSlaveComponent(ev.UniqueId, ev.Name,ev.Content.DisplayName, ev.Content.PluginUrn,
                ev.ConnectableComponents.Select(Translator.To).ToImmutableArray(), ev.MaxCount.Match<int?>(i => i, () => null)))),
            _messageBus.Send(new OpenComponentEditorTabCommand(ev.Content.PluginUrn, ev.UniqueId)));
    }
    /// <summary>
    /// Builds the same pair of messages as the slave handler, but wraps the data in the
    /// message-level master component type.
    /// </summary>
    private Func<ModbusMasterAdded, Task> HandleModbusMasterAdded() {
        return ev => Task.WhenAll(
            _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.ModbusMasterComponent(ev.UniqueId, ev.Name, ev.Content.DisplayName, ev.Content.PluginUrn,
                ev.ConnectableComponents.Select(Translator.To).ToImmutableArray(), ev.MaxCount.Match<int?>(i => i, () => null)))),
            _messageBus.Send(new OpenComponentEditorTabCommand(ev.Content.PluginUrn, ev.UniqueId)));
    }

    /// <summary>
    /// Slave devices carry no connectable components and no maximum count, so only the id, name,
    /// display name and plugin URN are published.
    /// </summary>
    private Func<ModbusSlaveDeviceAdded, Task> HandleModbusSlaveDeviceAdded() {
        return ev => Task.WhenAll(
            _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.ModbusSlaveDeviceComponent(ev.UniqueId, ev.Name, ev.Content.DisplayName, ev.Content.PluginUrn))),
            _messageBus.Send(new OpenComponentEditorTabCommand(ev.Content.PluginUrn, ev.UniqueId)));
    }

    /// <summary>
    /// Reports that the component was not added and sends a removal command addressed with
    /// pluginUrn. Its reply channel accepts a single RemoveComponentResult and ignores it by
    /// completing at once.
    /// </summary>
    private Task HandleFailureResult(Guid componentUId, Urn pluginUrn) {
        return Task.WhenAll(
            _messageBus.Send(new ComponentNotAddedEvent(componentUId)),
            _messageBus.Send(new RemoveComponentCommand(componentUId,
                _returnAddress.CreateHeader(
                    _returnAddress.CreateSingleMessageChannel<RemoveComponentResult>(_ => Task.CompletedTask)), pluginUrn)));
    }

    /// <summary>
    /// Builds the slave-device component inline, taking the display name and id from the target
    /// component. Unlike slaves and masters, the command also receives parentComponentUId.
    /// </summary>
    private Task AddModbusSlaveDeviceToProject(
        Guid componentUId,
        ImmutableArray<string> fileNames,
        string targetComponentId,
        string instanceName,
        Guid parentComponentUId,
        Guid deviceComponentUId, Urn pluginUrn) {
        return _projectRepository.Send(
            new UpdateProject(option => option.Match(
                    project => _deviceTargetRepository.Ask(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head)).AsOption()
                        .IfNone(() => throw new InvalidOperationException())
                        .Map(target => target.FindComponentById(targetComponentId).GetOrElse(() => throw new InvalidOperationException()))
                        .Tap(component => project.Execute(new AddModbusSlaveDevice(deviceComponentUId, new ModbusSlaveDeviceComponent(
                            componentUId, new ComponentEditorInfo(pluginUrn, component.GetDisplayName()), instanceName, component.Id, ComponentFileNames.From(fileNames))
                            , parentComponentUId)))
                        .Tap(c => _serializer.Send(new ProjectSerializer.Serialize(project.CreateSnapshot(), () => _messageBus.Send(new ProjectSavedEvent())))),
                    () => throw new InvalidOperationException()),
                _domainHandlers.RegisterTransactionalHandler(
                    HandleModbusSlaveDeviceAdded())));
    }

    /// <summary>
    /// Reads the single stored project and returns the editor info of the component with
    /// parentComponentUId. It throws when the project or that component's editor info cannot be
    /// found, rather than returning an empty option.
    /// </summary>
    private Task<Option<ComponentEditorInfo>> LoadParentComponentEditorInfo(Guid parentComponentUId) {
        return _projectRepository.Ask(ProjectRepository.LoadSingleProject.Instance)
            .AsOption()
            .IfNone(() => throw new InvalidOperationException())
            .Bind(project => project.FindComponentEditorInfo(parentComponentUId)
                .IfNone(() => throw new InvalidOperationException()));
    }

    /// <summary>
    /// Pairs the plugin URN with the target component's display name for the editor info. The port
    /// comes from the port service, keyed by the device modification name, the device target and
    /// the target component.
    /// </summary>
    private ModbusSlaveComponent CreateModbusSlaveComponent(
        Guid componentUId,
        ImmutableArray<string> fileNames,
        Component targetComponent,
        string instanceName,
        DeviceTarget deviceTarget,
        string modificationName,
        Urn pluginUrn) {
        return new ModbusSlaveComponent(
            componentUId,
            new ComponentEditorInfo(pluginUrn, targetComponent.GetDisplayName()),
            instanceName,
            targetComponent.Id,
            ComponentFileNames.From(fileNames),
            new ProjectComponentPort(
                _createPortService.CreatePortBy<NewProjectComponent, NewProjectComponentSnapshot>(
                    modificationName, deviceTarget, targetComponent)));
    }

    /// <summary>
    /// The master's port is created from the target component's connector rather than from a
    /// modification name.
    /// </summary>
    private ModbusMasterComponent CreateModbusMasterComponent(
        Guid componentUId,
        ImmutableArray<string> fileNames,
        Component targetComponent,
        string instanceName,
        DeviceTarget deviceTarget,
        Urn pluginUrn) {
        // SingleOrDefault throws when there is more than one connector. With none it yields the
        // default value, and the empty branch of the match then throws InvalidOperationException.
        var option = targetComponent.Connectors.SingleOrDefault().AsOption();
        return option.Match(
            connector => new ModbusMasterComponent(
                componentUId,
                new ComponentEditorInfo(pluginUrn, targetComponent.GetDisplayName()),
                instanceName,
                targetComponent.Id,
                ComponentFileNames.From(fileNames),
                new ProjectComponentPort(
                    _createPortService.CreateByConnector<NewProjectComponent, NewProjectComponentSnapshot>(
                        connector, deviceTarget))),
            () => throw new InvalidOperationException());
    }
}
