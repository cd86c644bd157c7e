/*
 * Each public entry sends an UpdateProject request to the project repository, and the work happens
 * in its project-loaded callback. That callback loads the device target named first in the
 * project's metadata, finds the requested device-description component, builds the domain
 * component with its ports and executes the matching domain command. Only after that does it
 * serialize a snapshot, so the saved project already contains the new component, and
 * ProjectSavedEvent is published once the save succeeds. Domain events raised by the command reach
 * the handlers passed with the same request. Those handlers announce the component on the message
 * bus, open its editor tab and, for top-level components, update source directories. Slaves under
 * a master are not added directly: their project update is wrapped in a callback and handed to
 * AddSlaveToMaster together with a bridge message.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.ModbusMaster.Serial;
using PluginsBridge.Messages.ModbusMaster.Tcp;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Serial;
using ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Tcp;
using ProjectTree.Application.Domain.Project.Commands.ModbusSlave;
using ProjectTree.Application.Domain.Project.ModbusMaster.Serial;
using ProjectTree.Application.Domain.Project.ModbusMaster.Tcp;
using ProjectTree.Application.Domain.Project.ModbusSlave;
using ProjectTree.Application.Messages;
using ProjectTree.Messages;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;
using ProjectTree.Messages.Events;
using UniformResourceName;
using ProjectRepository = ProjectTree.Application.Messages.ProjectRepository;
using DeviceTargetRepository = ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectSerializer = ProjectTree.Application.Messages.ProjectSerializer;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

internal sealed partial class AddCommunicationComponentService(
   IRepositoryAgent<Domain.Project.Project> projectRepository,
   IRepositoryAgent<DeviceTarget> deviceTargetRepository,
   IMessageBus messageBus,
   [InjectAgent(InjectingAgentType.Serializer)]IAgent serializer,
   ICreatePortService createPortService,
   IDomainHandlers domainHandlers,
   IReturnAddress returnAddress,
   IAgent<IFortProxyMessage> fortDispatcher) : IAddCommunicationComponentService
{
   private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository = projectRepository;
   private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepository = deviceTargetRepository;
   private readonly IMessageBus _messageBus = messageBus;
   /// <summary>
   /// Agent chosen by the InjectAgent attribute; it receives project snapshots to write and calls
   /// back when the save succeeds.
   /// </summary>
   private readonly IAgent _serializer = serializer;
   /// <summary>
   /// Builds the port objects that become each component's ports and set the connection group and
   /// maximum count of its connectable components.
   /// </summary>
   private readonly ICreatePortService _createPortService = createPortService;
   /// <summary>
   /// Builds the handler sets that UpdateProject uses to route domain events raised by the executed
   /// command.
   /// </summary>
   private readonly IDomainHandlers _domainHandlers = domainHandlers;
   /// <summary>
   /// Creates reply channels and message headers for commands whose results are received and then
   /// discarded.
   /// </summary>
   private readonly IReturnAddress _returnAddress = returnAddress;
   /// <summary>
   /// Receives source-directory updates when component storage paths change.
   /// </summary>
   private readonly IAgent<IFortProxyMessage> _fortDispatcher = fortDispatcher;

   /// <summary>
   /// A missing project, device target or target component throws InvalidOperationException inside
   /// the callback. A failed project request or a cancellation completes without doing anything.
   /// The registered handlers react to SlaveAdded and to ComponentStoragePathsChanged.
   /// </summary>
   public Task AddModbusSlave(CommunicationComponentData data)
      => _projectRepository
         .Send(new UpdateProject(update: (Option<Domain.Project.Project> option) => option.Match(
               project => _deviceTargetRepository
                  .Ask<Option<DeviceTarget>>(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head))
                  .Then(opt => opt.ThrowIfNone<InvalidOperationException>())
                  .Map(target => (target, target.FindComponentById(data.TargetComponentId).GetOrElse(() => throw new InvalidOperationException())))
                  .Tap(tuple => project.Execute(new Domain.Project.Commands.ModbusSlave.AddSlave(
                     data.DeviceComponentUId,
                     CreateModbusSlaveComponent(
                        data.ComponentUId,
                        data.FileNames,
                        tuple.Item2,
                        data.InstanceName,
                        tuple.Item1,
                        project.GetDeviceModificationIdBy(data.DeviceComponentUId),
                        data.PluginUrn))))
                  .Tap(c => _serializer.Send(new ProjectSerializer.Serialize(
                     project.CreateSnapshot(),
                     onProjectSaved: _ => _messageBus.Send(new ProjectSavedEvent())))),
               () => throw new InvalidOperationException()),
            onSuccess: _ => Task.CompletedTask,
            onFailure: () => Task.CompletedTask,
            handler: _domainHandlers
               .RegisterTransactionalHandler(HandleModbusSlaveAdded())
               .AddTransactionalHandler(HandleComponentStoragePathsChanged(), _domainHandlers)));

   /// <summary>
   /// Unlike the slave, no device modification id is used here; the port and its connectable
   /// components come from the component's single connector.
   /// </summary>
   public Task AddModbusTcpMaster(CommunicationComponentData data)
      => _projectRepository
         .Send(new UpdateProject(update: (Option<Domain.Project.Project> option) =>
            {
               // A missing project becomes an exception here rather than going through a Match, so
               // the rest of the chain runs only on a loaded project.
               var unwrappedOption = option.ThrowIfNone<InvalidOperationException>();
               return unwrappedOption.Tap(project => _deviceTargetRepository
                  .Ask<Option<DeviceTarget>>(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head))
                  .Then(opt => opt.ThrowIfNone<InvalidOperationException>())
                  .Map(target => (target, target.FindComponentById(data.TargetComponentId).Unwrap()))
                  .Tap(tuple => project.Execute(new Domain.Project.Commands.ModbusMaster.Tcp.AddMaster(
                     data.DeviceComponentUId,
                     CreateModbusTcpMasterComponent(
                        data.ComponentUId,
                        data.FileNames,
                        tuple.Item2,
                        data.InstanceName, tuple.Item1,
                        data.PluginUrn))))
                  .Tap(c => _serializer.Send(new ProjectSerializer.Serialize(
                     project.CreateSnapshot(),
                     onProjectSaved: _ => _messageBus.Send(new ProjectSavedEvent())))));
            },
            onSuccess: _ => Task.CompletedTask,
            onFailure: () => Task.CompletedTask,
            handler: _domainHandlers
               .RegisterTransactionalHandler(HandleTcpMasterComponentAdded())
               .AddTransactionalHandler(HandleComponentStoragePathsChanged(), _domainHandlers)));

   /// <summary>
   /// The serial master uses the device modification id to decide which connectors take
   /// modification-specific connectable components. It also passes a save-failure callback that
   /// completes without action, so ProjectSavedEvent is sent only from onProjectSaved.
   /// </summary>
   public Task AddModbusSerialMaster(CommunicationComponentData data)
      => _projectRepository
         .Send(new UpdateProject(update: (Option<Domain.Project.Project> option) =>
            {
               var unwrappedOption = option.ThrowIfNone<InvalidOperationException>();
               return unwrappedOption.Tap(project => _deviceTargetRepository
                  .Ask<Option<DeviceTarget>>(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head))
                  .Then(opt => opt.ThrowIfNone<InvalidOperationException>())
                  .Map(target => (target, target.FindComponentById(data.TargetComponentId).Unwrap()))
                  .Tap(tuple => project.Execute(new Domain.Project.Commands.ModbusMaster.Serial.AddMaster(
                     data.DeviceComponentUId,
                     CreateModbusSerialMasterComponent(
                        data.ComponentUId,
                        data.FileNames,
                        tuple.Item2,
                        data.InstanceName,
                        tuple.Item1,
                        project.GetDeviceModificationIdBy(data.DeviceComponentUId),
                        data.PluginUrn))))
                  .Tap(c => _serializer.Send(new ProjectSerializer.Serialize(
                     project.CreateSnapshot(),
                     onProjectSaved: _ => _messageBus.Send(new ProjectSavedEvent()),
                     onFailed: () => Task.CompletedTask))));
            },
            onSuccess: _ => Task.CompletedTask,
            onFailure: () => Task.CompletedTask,
            handler: _domainHandlers
               .RegisterTransactionalHandler(HandleSerialMasterComponentAdded())
               .AddTransactionalHandler(HandleComponentStoragePathsChanged(), _domainHandlers)));

   /// <summary>
   /// The project update is passed as a lambda, so it runs only when AddSlaveToMaster invokes it.
   /// The bridge SlaveComponent carries only the new component's id.
   /// </summary>
   public Task AddSlaveToTcpMaster(CommunicationComponentData data)
      => AddSlaveToMaster(
         data, 
         () => AddTcpSlaveToProject(data.ComponentUId, data.FileNames, data.TargetComponentId, data.InstanceName, data.ParentComponentUId, data.DeviceComponentUId, data.PluginUrn), 
         new PluginsBridge.Messages.ModbusMaster.Tcp.SlaveComponent(data.ComponentUId));

   /// <summary>
   /// targetConnectionGroups is passed through unchanged to the serial AddSlave command.
   /// </summary>
   public Task AddSlaveToSerialMaster(CommunicationComponentData data, FList<string> targetConnectionGroups)
      => AddSlaveToMaster(
         data,
         () => AddSerialSlaveToProject(data.ComponentUId, data.FileNames, data.TargetComponentId, data.InstanceName, data.ParentComponentUId, data.DeviceComponentUId, data.PluginUrn, targetConnectionGroups),
         new PluginsBridge.Messages.ModbusMaster.Serial.SlaveComponent(data.ComponentUId));

   /// <summary>
   /// Asks the parent master's plugin to take the new slave; addToProject runs only after it
   /// answers with success. A failed answer asks the slave's own plugin to remove the component,
   /// so the project stays unchanged. The returned task ends with the answer and fails on a failed
   /// one, so the caller can report the outcome.
   /// </summary>
   private Task AddSlaveToMaster(CommunicationComponentData data, Func<Task> addToProject, PluginsBridge.Messages.ProjectComponent child)
   {
      var answered = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
      return LoadParentComponentEditorInfo(data.ParentComponentUId)
         .Then(parentEditorInfo => _messageBus.Send(new AddChildComponentCommand(
            _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<AddChildComponentResult>(r =>
               (r.IsFailure
                  ? HandleFailureResult(data.ComponentUId, data.PluginUrn)
                     .Then(() => answered.TrySetException(new InvalidOperationException($"The master did not take the slave {data.ComponentUId}.")))
                  : addToProject().Then(() => answered.TrySetResult()))
               .ForwardExceptions(error => Task.FromResult(answered.TrySetException(error))))),
            data.ParentComponentUId,
            child,
            parentEditorInfo.PluginUrn)))
         .Then(() => answered.Task);
   }

   /// <summary>
   /// Task.WhenAll starts the announcement and the editor opening together, and the handler
   /// completes when both are done. Connectable components are translated into message form and
   /// collected into an immutable array.
   /// </summary>
   private Func<Domain.Events.ModbusSlave.SlaveAdded, Task> HandleModbusSlaveAdded()
      => ev => Task.WhenAll(
         _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.ModbusSlaveComponent(
            ev.UniqueId,
            ev.Name,
            ev.Content.DisplayName,
            ev.Content.PluginUrn,
            ev.ConnectableComponents.Select(Translator.To).ToArray().ToImmutableArray()))),
         OpenEditor(ev.Content.PluginUrn, ev.UniqueId));

   /// <summary>
   /// Same shape as the slave handler, but it announces a TCP master component.
   /// </summary>
   private Func<Domain.Events.ModbusMaster.Tcp.MasterAdded, Task> HandleTcpMasterComponentAdded()
      => ev => Task.WhenAll(
         _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.ModbusMaster.TcpMasterComponent(
            ev.UniqueId,
            ev.Name,
            ev.Content.DisplayName,
            ev.Content.PluginUrn,
            ev.ConnectableComponents.Select(Translator.To).ToArray().ToImmutableArray()))),
         OpenEditor(ev.Content.PluginUrn, ev.UniqueId));

   /// <summary>
   /// Same shape as the TCP master handler, but it announces a serial master component.
   /// </summary>
   private Func<Domain.Events.ModbusMaster.Serial.MasterAdded, Task> HandleSerialMasterComponentAdded()
      => ev => Task.WhenAll(
         _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.ModbusMaster.SerialMasterComponent(
            ev.UniqueId,
            ev.Name,
            ev.Content.DisplayName,
            ev.Content.PluginUrn,
            ev.ConnectableComponents.Select(Translator.To).ToArray().ToImmutableArray()))),
         OpenEditor(ev.Content.PluginUrn, ev.UniqueId));

   /// <summary>
   /// Slave devices under a TCP master are announced without connectable components.
   /// </summary>
   private Func<Domain.Events.ModbusMaster.Tcp.SlaveAdded, Task> HandleTcpSlaveAdded()
      => ev => Task.WhenAll(
         _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.ModbusMaster.SlaveDeviceComponent(
            ev.UniqueId,
            ev.Name,
            ev.Content.DisplayName,
            ev.Content.PluginUrn))),
         OpenEditor(ev.Content.PluginUrn, ev.UniqueId));

   /// <summary>
   /// The serial slave converts itself to its message form with To(), and the plugin URN and id for
   /// the editor are read from it.
   /// </summary>
   private Func<Domain.Events.ModbusMaster.Serial.SlaveAdded, Task> HandleSerialSlaveAdded()
      => ev => Task.WhenAll(
         _messageBus.Send(new ComponentAddedEvent(ev.SerialSlave.To())),
         OpenEditor(ev.SerialSlave.EditorInfo.PluginUrn, ev.SerialSlave.UniqueId));

   /// <summary>
   /// Storage paths and the project directory are forwarded as they are; both the result callback
   /// and the failure callback complete without action.
   /// </summary>
   private Func<ComponentStoragePathsChanged, Task> HandleComponentStoragePathsChanged()
      => ev => _fortDispatcher.Send(new UpdateSourceDirectories(
         ev.StoragePaths,
         ev.ProjectDirectoryPath,
         _ => Task.CompletedTask,
         () => Task.CompletedTask));

   /// <summary>
   /// Sends a removal for the component to the given plugin. The reply header wraps a
   /// single-message channel whose result is discarded.
   /// </summary>
   private Task HandleFailureResult(Guid componentUId, Urn pluginUrn)
      => _messageBus.Send(new RemoveComponentCommand(
         componentUId,
         _returnAddress.CreateHeader<RemoveComponentResult>(
               _returnAddress.CreateSingleMessageChannel<RemoveComponentResult>(_ => Task.CompletedTask)), pluginUrn));

   /// <summary>
   /// Builds only the command callback, while AddSlaveToProject does the loading, lookup and
   /// saving. The component argument is the device-description component found for
   /// targetComponentId, which supplies the display name and Id. Only HandleTcpSlaveAdded is
   /// registered, so this path sends no source-directory update.
   /// </summary>
   private Task AddTcpSlaveToProject(
      Guid componentUId,
      System.Collections.Immutable.ImmutableArray<string> fileNames,
      string targetComponentId,
      string instanceName,
      Guid parentComponentUId,
      Guid deviceComponentUId,
      Urn pluginUrn)
      => AddSlaveToProject(
            targetComponentId,
            (project, component) => project.Execute(new ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Tcp.AddSlave(deviceComponentUId, new ProjectTree.Application.Domain.Project.ModbusMaster.Tcp.SlaveComponent(
               componentUId,
               new ComponentEditorInfo(
                  pluginUrn,
                  component.GetDisplayName()),
               instanceName,
               component.Id,
               ComponentFileNames.From(fileNames)), parentComponentUId)),
            _domainHandlers.RegisterTransactionalHandler(HandleTcpSlaveAdded()));

   /// <summary>
   /// Same construction as the TCP variant, except that the serial AddSlave command also receives
   /// targetConnectionGroups.
   /// </summary>
   private Task AddSerialSlaveToProject(
         Guid componentUId,
         System.Collections.Immutable.ImmutableArray<string> fileNames,
         string targetComponentId,
         string instanceName,
         Guid parentComponentUId,
         Guid deviceComponentUId,
         Urn pluginUrn,
         FList<string> targetConnectionGroups)
      => AddSlaveToProject(
            targetComponentId,
            (project, component) => project.Execute(new ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Serial.AddSlave(deviceComponentUId, new ProjectTree.Application.Domain.Project.ModbusMaster.Serial.SlaveComponent(
               componentUId,
               new ComponentEditorInfo(
                  pluginUrn,
                  component.GetDisplayName()),
               instanceName,
               component.Id,
               ComponentFileNames.From(fileNames)), parentComponentUId, targetConnectionGroups)),
            _domainHandlers.RegisterTransactionalHandler(HandleSerialSlaveAdded()));

   /// <summary>
   /// Shared pipeline for slaves under a master. It loads the project's first device target, throws
   /// if it or the target component is missing, runs the caller's command and then serializes the
   /// snapshot. The handler passed in is the whole handler set for the request.
   /// </summary>
   private Task AddSlaveToProject(
      string targetComponentId,
      Action<Domain.Project.Project, Component> executeCommand,
      DomainEventHandler handler)
      => _projectRepository
         .Send(new UpdateProject(update: (Option<Domain.Project.Project> option) => option.Match(
               project => _deviceTargetRepository
                  .Ask<Option<DeviceTarget>>(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head))
                  .IfNone(static Task () => throw new InvalidOperationException())
                  .Map(target => target.FindComponentById(targetComponentId).GetOrElse(() => throw new InvalidOperationException()))
                  .Tap(component => executeCommand(project, component))
                  .Tap(c => _serializer.Send(new ProjectSerializer.Serialize(
                        project.CreateSnapshot(),
                        onProjectSaved: _ => _messageBus.Send(new ProjectSavedEvent())))),
               () => throw new InvalidOperationException()),
            onSuccess: static _ => Task.CompletedTask,
            onFailure: () => Task.CompletedTask,
            handler));

   /// <summary>
   /// A null project throws, and so does a parent id that has no editor info, so callers always get
   /// a value or an exception.
   /// </summary>
   private Task<ComponentEditorInfo> LoadParentComponentEditorInfo(Guid parentComponentUId)
      => _projectRepository
         .Ask<Domain.Project.Project>(ProjectRepository.LoadSingleProject.Instance)
         .Then(project => project ?? throw new InvalidOperationException())
         .Then(project => project.FindComponentEditorInfo(parentComponentUId).ThrowIfNone<InvalidOperationException>().Unwrap());

   /// <summary>
   /// modificationName receives the value from project.GetDeviceModificationIdBy, which selects
   /// both the port and the connectable components.
   /// </summary>
   private Domain.Project.ModbusSlave.SlaveComponent CreateModbusSlaveComponent(
      Guid componentUId,
      ImmutableArray<string> fileNames,
      Component targetComponent,
      string instanceName,
      DeviceTarget deviceTarget,
      string modificationName,
      Urn pluginUrn)
   {
      // A slave gets exactly one port, built from the modification, the device target and the
      // component.
      var port = new ProjectComponentPort(_createPortService.CreatePortBy<NewProjectComponent, NewProjectComponentSnapshot>(modificationName, deviceTarget, targetComponent));

      // Every connectable component shares this single port's connection group and maximum count.
      return new Domain.Project.ModbusSlave.SlaveComponent(
         componentUId,
         new ComponentEditorInfo(
            pluginUrn,
            targetComponent.GetDisplayName()),
         instanceName,
         targetComponent.Id,
         ComponentFileNames.From(fileNames),
         port,
         FList.CreateRange([.. deviceTarget
            .FindConnectableComponentsBy(modificationName, targetComponent)
            .Select(c => Domain.Project.ConnectableComponent.From(c, port.GetConnectionsGroup(), port.GetMaxCount()))]));
   }

   private Domain.Project.ModbusMaster.Tcp.MasterComponent CreateModbusTcpMasterComponent(
      Guid componentUId,
      ImmutableArray<string> fileNames,
      Component targetComponent,
      string instanceName,
      DeviceTarget deviceTarget,
      Urn pluginUrn)
   {
      // SingleOrDefault returns null when there are no connectors and throws
      // InvalidOperationException when there is more than one. A TCP master therefore needs
      // exactly one connector.
      var connector = targetComponent.Connectors.SingleOrDefault().AsOption();

      // The None branch throws, so the method returns only when a connector was found.
      return connector.Match(
         connector =>
         {
            // Connectable components are looked up by the connector's id, and a null ConnectorId
            // throws.
            return new ProjectComponentPort(_createPortService.CreateByConnector<NewProjectComponent, NewProjectComponentSnapshot>(connector, deviceTarget))
               .AsOption()
               .Map(port => new Domain.Project.ModbusMaster.Tcp.MasterComponent(
                  componentUId,
                  new ComponentEditorInfo(
                     pluginUrn,
                     targetComponent.GetDisplayName()),
                  instanceName,
                  targetComponent.Id,
                  ComponentFileNames.From(fileNames),
                  port,
                  FList.CreateRange([.. deviceTarget
                     .FindConnectableComponentsBy(connector.ConnectorId ?? throw new InvalidOperationException())
                     .Select(c => Domain.Project.ConnectableComponent.From(c, port.GetConnectionsGroup(), port.GetMaxCount()))])));
         },
         () => throw new InvalidOperationException())
         .Unwrap();
   }

   private Domain.Project.ModbusMaster.Serial.MasterComponent CreateModbusSerialMasterComponent(
      Guid componentUId,
      ImmutableArray<string> fileNames,
      Component targetComponent,
      string instanceName,
      DeviceTarget deviceTarget,
      string modificationName,
      Urn pluginUrn)
   {
      // Each connector of the component gets its own port. Connectors whose id is among the
      // modification's connector ids take the modification's connectable components; the others
      // use their own connector id. OrderBy on the flag puts unlisted connectors first and keeps
      // the original order within each group. For example, connectors A (listed) and B (unlisted)
      // yield ports [B, A]. Each connectable component takes the group and maximum count of the
      // port it came from.
      return Prelude.Some(deviceTarget
               .GetConnectorIdsBy(modificationName))
               .Map(connectorIds => targetComponent.Connectors
                  .Select(connector => (connector, connectorIds.Contains(connector.ConnectorId)))
                  .Select(x => (
                     new ProjectComponentPort(_createPortService.CreateByConnector<NewProjectComponent, NewProjectComponentSnapshot>(x.connector, deviceTarget)),
                     x.Item2 ? deviceTarget.FindConnectableComponentsBy(modificationName, targetComponent) : deviceTarget.FindConnectableComponentsBy(x.connector.ConnectorId),
                     x.Item2))
                  .OrderBy(x => x.Item3)
                  .ToImmutableArray())
               .Map(portsWithConnectableComponents => new Domain.Project.ModbusMaster.Serial.MasterComponent(
                  componentUId,
                  new ComponentEditorInfo(
                  pluginUrn,
                  targetComponent.GetDisplayName()),
                  instanceName,
                  targetComponent.Id,
                  ComponentFileNames.From(fileNames),
                  FList.CreateRange([.. portsWithConnectableComponents.Select(x => x.Item1)]),
                  FList.CreateRange([.. portsWithConnectableComponents.SelectMany(x => x.Item2.Select(c => Domain.Project.ConnectableComponent.From(c, x.Item1.GetConnectionsGroup(), x.Item1.GetMaxCount())))])))
              .Unwrap();
   }

   /// <summary>
   /// The command goes to the message bus with a one-shot reply channel whose result is ignored.
   /// The returned task covers only sending the command, not opening the tab.
   /// </summary>
   private Task OpenEditor(Urn pluginUrn, Guid componentUId)
      => Prelude.Some(_returnAddress.CreateSingleMessageChannel<JalmenexAlta.Messages.CommandResults.OpenComponentEditorTabResult>(_ => Task.CompletedTask))
         .Tap(returnChannel => _messageBus.Send(new JalmenexAlta.Messages.Commands.OpenComponentEditorTabCommand(returnChannel, pluginUrn, componentUId)))
         .Ignore();
}
