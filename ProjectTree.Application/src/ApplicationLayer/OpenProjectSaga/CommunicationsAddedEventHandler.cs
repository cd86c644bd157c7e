/*
 * Reopens the communication components saved in a project file for one device and tells the
 * orchestrating agent when they are all in. Handle returns a callback for the CommunicationsAdded
 * event. When the event's device matches, the callback publishes the communications container,
 * counts the expected components and arms a count trigger that sends
 * AllCommunicationsOpenedFromFile when it completes. Each saved component is requested from its
 * editor plugin over the message bus, and the plugin's reply adds a domain component to the
 * project through the repository. Stored updates, or components marked unavailable, signal the
 * trigger, while added Modbus masters and slaves go on to open their saved children.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using JalmenexAlta.Messages;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Application.Messages.OpenProjectSaga;
using ProjectTree.Messages.Events;
using UniformResourceName;
using static FunctionalProgramming.Prelude;
using ModbusMasterComponent = ProjectTree.Application.Domain.Project.ModbusMasterComponent;
using ModbusSlaveComponent = ProjectTree.Application.Domain.Project.ModbusSlaveComponent;
using ModbusSlaveDeviceComponent = ProjectTree.Application.Domain.Project.ModbusSlaveDeviceComponent;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga
{
    /// <summary>
    /// No per-open state is kept in fields. The component list, trigger signal and orchestrator
    /// travel through method arguments and closures instead.
    /// </summary>
    internal class CommunicationsAddedEventHandler : ICommunicationsAddedEventHandler
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent<LogMessage> _logAgent;
        private readonly IRepositoryAgent<Project> _projectRepo;
        private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepo;
        private readonly IMessageBus _messageBus;
        /// <summary>
        /// Creates the single-message reply channels and message headers that route each
        /// OpenComponentFromFileResult back to the handler built for that component.
        /// </summary>
        private readonly IReturnAddress _returnAddress;
        /// <summary>
        /// Used only in GetComponent, as the existence test handed to
        /// ComponentFileNames.ByCondition.
        /// </summary>
        private readonly IFileSystemManager _fileSystemManager;
        /// <summary>
        /// Builds the ports of Modbus master and Modbus slave components; the other component kinds
        /// get no port.
        /// </summary>
        private readonly ICreatePortService _createPortService;
        /// <summary>
        /// Registry on which the handler chain for the project's domain events is built before each
        /// UpdateProject is sent.
        /// </summary>
        private readonly IDomainHandlers _domainHandlers;

        public CommunicationsAddedEventHandler(
            IAgent<Exception> errorHandler, 
            IAgent<LogMessage> logAgent, 
            IRepositoryAgent<Project> projectRepo, 
            IRepositoryAgent<DeviceTarget> deviceTargetRepo, 
            IMessageBus messageBus, IReturnAddress returnAddress, 
            IFileSystemManager fileSystemManager, 
            ICreatePortService createPortService, 
            IDomainHandlers domainHandlers)
        {
            _errorHandler = errorHandler;
            _logAgent = logAgent;
            _projectRepo = projectRepo;
            _deviceTargetRepo = deviceTargetRepo;
            _messageBus = messageBus;
            _returnAddress = returnAddress;
            _fileSystemManager = fileSystemManager;
            _createPortService = createPortService;
            _domainHandlers = domainHandlers;
        }

        /// <summary>
        /// communicationComponents is the saved list for the device, communicationComponentUId
        /// becomes the parent of its top-level entries, and orchestrator receives either
        /// AllCommunicationsOpenedFromFile or ProjectOpeningFailed. The returned function does
        /// nothing for events whose DeviceUId differs from deviceUId.
        /// </summary>
        public Func<CommunicationsAdded, Task> Handle(
            FList<DeserializedProjectComponentData> communicationComponents,
            SingleFileName projectFileName,
            Guid communicationComponentUId,
            string deviceTargetUId,
            Guid deviceUId,
            IAgent orchestrator)
        {
            // A missing device target throws InvalidOperationException, which ForwardExceptions
            // turns into ProjectOpeningFailed. With a count of zero the callback runs at once.
            // Otherwise the trigger runs it after that many signals. For example, two saved
            // entries where the first has three children need 5 signals.
            return ev => Some(ev.DeviceUId)
                .If(uid => uid == deviceUId, matchedUId =>
                    _deviceTargetRepo.Ask(new LoadDeviceTargetByUniqueId(deviceTargetUId)).AsOption()
                        .IfNone(() => throw new InvalidOperationException())
                        .Tap(device => _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.CommunicationsComponent(
                            ev.ComponentUId,
                            ev.InstanceName,
                            ev.DeviceUId,
                            ev.ConnectableComponents.Select(Translator.To).ToImmutableArray(),
                            ev.MaxCount.Match<int?>(i => i, () => null)))))
                        .Map(target => (
                            Device: target,
                            CommunicationCount: CalculateCommunicationCount(communicationComponents),
                            CommunicationAddedCallback: Fun(() => orchestrator.Send(new AllCommunicationsOpenedFromFile()))))
                        .IfElse(
                            tuple => tuple.CommunicationCount == 0,
                            tuple => tuple.CommunicationAddedCallback(),
                            tuple => Some(AgentModel.Trigger.CreateByCount(tuple.CommunicationCount, () => tuple.CommunicationAddedCallback()))
                                .Tap(trigger =>
                                    OpenDeserializedComponents(
                                        communicationComponents,
                                        tuple.Device,
                                        GetAbsolutePath(projectFileName),
                                        communicationComponentUId,
                                        ev.DeviceUId,
                                        trigger.Signal,
                                        orchestrator)
                                )))
                .ForwardExceptions(e => orchestrator.Send(new ProjectOpeningFailed()));
        }

        /// <summary>
        /// Builds one opening request for each saved entry. It resolves the entry's target
        /// component and files, announces that opening has started under a fresh component id, and
        /// sends an OpenComponentFromFileCommand to the entry's editor plugin. The reply channel is
        /// created in Map before the command is sent in Tap, so the handler exists before any
        /// answer can arrive.
        /// </summary>
        private Task OpenDeserializedComponents(
            FList<DeserializedProjectComponentData> communicationComponents, 
            DeviceTarget deviceTarget, 
            Func<string, string> getAbsolutePath, 
            Guid parentComponentUId, 
            Guid deviceUId, 
            Func<Task> incrementFunc,
            IAgent orchestrator)
        {
            return communicationComponents.ForEach(async data =>
            {
                // Throws when the entry's TargetComponentId is not found for this device target.
                var (targetComponent, fileNames) = await GetComponent(data, deviceTarget.UniqueId, getAbsolutePath);

                // The same new Guid goes into the started event and the command, so the tree entry
                // and the plugin's reply share one id.
                await Some(Guid.NewGuid())
                    .Tap(componentUId => _messageBus.Send(new ComponentOpeningStartedEvent(
                        componentUId,
                        parentComponentUId,
                        fileNames.ComponentName,
                        Urn.FromNss(targetComponent.EditorPluginName))))
                    .Map(componentUId => (
                        _returnAddress.CreateSingleMessageChannel<OpenComponentFromFileResult>(
                            HandleOpenCommunicationComponentResult(deviceTarget, targetComponent,
                                parentComponentUId, fileNames, deviceUId, deviceTarget.UniqueId,
                                data.Children, getAbsolutePath, incrementFunc, orchestrator)),
                        componentUId
                    ))
                    .Tap(tuple => _messageBus.Send(new OpenComponentFromFileCommand(
                        _returnAddress.CreateHeader(tuple.Item1),
                        fileNames.GetFileNames().ToImmutableArray(),
                        Urn.FromNss(targetComponent.EditorPluginName),
                        tuple.Item2,
                        Translator.ToDeviceTargetComponent(targetComponent, deviceTarget)
                    )));
            });
        }

        /// <summary>
        /// Builds the reply handler for one opened component. Besides the add, the handler must
        /// keep the completion trigger in step through incrementFunc, and it carries the entry's
        /// saved children so that added masters and slaves can open them.
        /// </summary>
        private Func<OpenComponentFromFileResult, Task> HandleOpenCommunicationComponentResult(
            DeviceTarget deviceTarget, 
            Component targetComponent, 
            Guid parentComponentUId, 
            ComponentFileNames fileNames, 
            Guid deviceUId, 
            string deviceTargetId,
            FList<DeserializedProjectComponentData> children,
            Func<string, string> getAbsolutePath,
            Func<Task> incrementFunc,
            IAgent orchestrator)
        {
            // The tuple's two functions are passed as arguments to result.Handle.
            // projectOpeningFailed is shared by the ProjectStoringFailed handler and by
            // ForwardExceptions.
            return result =>
            {
                // The first function registers handlers for the events the update raises, then
                // sends UpdateProject, whose function requires an existing project. ProjectStored
                // signals the trigger once, and ProjectStoringFailed reports failure. The second
                // function marks the component unavailable and signals children.Count() + 1 times,
                // for the component and its direct children. A component with 3 saved children
                // therefore signals 4 times, matching how CalculateCommunicationCount counted it.
                return Some(Fun(() => orchestrator.Send(new ProjectOpeningFailed())))
                    .Tap(projectOpeningFailed => Some(Unit.Default)
                        .Map(unit => (
                            HandleOpenComponentResultFunc: Fun<PluginsBridge.Messages.ProjectComponent, Task>(projectComponent =>
                                Some(_domainHandlers
                                        .RegisterHandler<ModbusSlaveAdded>(
                                            HandleModBusSlaveAdded(
                                                children,
                                                getAbsolutePath,
                                                deviceTargetId,
                                                deviceUId,
                                                incrementFunc,
                                                orchestrator))
                                        .AddHandler<ModbusMasterAdded>(
                                            ev => HandleModbusMasterAdded(children, ev.UniqueId, getAbsolutePath,
                                                deviceTargetId, deviceUId, incrementFunc, orchestrator),
                                            _domainHandlers)
                                        .AddTransactionalHandler<ModbusMasterAdded>(HandleAsTransactional, _domainHandlers)
                                        .AddTransactionalHandler<ModbusSlaveAdded>(HandleAsTransactional, _domainHandlers)
                                        .AddTransactionalHandler<ModbusSlaveDeviceAdded>(HandleAsTransactional, _domainHandlers)
                                        .AddTransactionalHandler<TcpServerAdded>(HandleAsTransactional, _domainHandlers)
                                        .AddTransactionalHandler<UartAdded>(HandleAsTransactional, _domainHandlers)
                                        .AddTransactionalHandler<MultipleUartUsageDetected>(
                                            ev => HandleAsTransactional(ev, orchestrator),
                                            _domainHandlers)
                                        .AddTransactionalHandler<ProjectStored>(
                                            stored => incrementFunc(),
                                            _domainHandlers)
                                        .AddTransactionalHandler<ProjectStoringFailed>(
                                            failed => projectOpeningFailed(),
                                            _domainHandlers))
                                    .Tap(handler => _projectRepo.Send(new UpdateProject(
                                        opt => TaskEx.AsTask(opt.IfNone(() => throw new InvalidOperationException())
                                            .Tap(project =>
                                            {
                                                // Only the five plugin component types below are
                                                // handled; any other runtime type throws
                                                // NotSupportedException inside the project update.
                                                if (projectComponent is PluginsBridge.Messages.ModbusMasterComponent c)
                                                {
                                                    // The master is attached to the device alone, with
                                                    // no parent id, and its port comes from the target
                                                    // component's single connector.
                                                    project.Execute(new AddModbusMaster(deviceUId,
                                                        CreateModbusMaster(c.UniqueId,
                                                            deviceTarget, targetComponent, fileNames)));
                                                }
                                                else if (projectComponent is PluginsBridge.Messages
                                                             .ModbusSlaveComponent s)
                                                {
                                                    // The slave's port depends on the device's
                                                    // modification name, which is read from the project
                                                    // being updated.
                                                    project.Execute(new AddModbusSlave(deviceUId,
                                                        CreateModbusSlave(s.UniqueId,
                                                            deviceTarget, targetComponent, fileNames,
                                                            project.GetDeviceModificationNameBy(deviceUId))));
                                                }
                                                else if (projectComponent is PluginsBridge.Messages
                                                             .ModbusSlaveDeviceComponent d)
                                                {
                                                    // Slave devices, TCP servers and UART interfaces
                                                    // also record parentComponentUId, the component they
                                                    // were opened under.
                                                    project.Execute(new AddModbusSlaveDevice(deviceUId,
                                                        CreateModbusSlaveDevice(d.UniqueId,
                                                            targetComponent, fileNames),
                                                        parentComponentUId));
                                                }
                                                else if (projectComponent is PluginsBridge.Messages
                                                             .TcpServerComponent t)
                                                {
                                                    project.Execute(new AddTcpServer(
                                                        CreateTcpServer(t.UniqueId, targetComponent,
                                                            fileNames),
                                                        deviceUId, parentComponentUId));
                                                }
                                                else if (projectComponent is PluginsBridge.Messages
                                                             .UartComponent u)
                                                {
                                                    project.Execute(new AddUartInterface(
                                                        CreateUartInterface(u.UniqueId, targetComponent,
                                                            fileNames),
                                                        deviceUId, parentComponentUId));
                                                }
                                                else
                                                    throw new NotSupportedException();
                                            })),
                                        handler)))
                                    .Ignore()),
                            IncrementFuncFunc: Fun<Guid, Task<Option<int>>>(componentUId =>
                                Some(children.Count() + 1)
                                    .Tap(count => _messageBus.Send(new MarkComponentAsUnavailableCommand(componentUId,
                                        Properties.Resources.UnavailableComponentToolTipMessage,
                                        Properties.Resources.UnavailableComponentToolTipTitle)))
                                    .Tap(count => Enumerable.Range(0, count)
                                        .ForEach(_ => incrementFunc()))
                            )))
                        .Tap(tuple => tuple.Apply(result.Handle))
                        .ForwardExceptions(e => projectOpeningFailed()));
            };
        }

        /// <summary>
        /// Publishes the opened Modbus slave with its connectable components. An absent MaxCount
        /// becomes null.
        /// </summary>
        private void HandleAsTransactional(ModbusSlaveAdded ev)
        {
            _messageBus.Send(new ComponentOpenedEvent(new ProjectTree.Messages.ModbusSlaveComponent(
                ev.UniqueId,
                ev.Name,
                ev.Content.DisplayName,
                ev.Content.PluginUrn,
                ev.ConnectableComponents.Select(Translator.To).ToImmutableArray(),
                ev.MaxCount.Match<int?>(i => i, () => null))));
        }

        /// <summary>
        /// Same as the slave overload, but publishes a Modbus master component.
        /// </summary>
        private void HandleAsTransactional(ModbusMasterAdded ev)
        {
            _messageBus.Send(new ComponentOpenedEvent(new ProjectTree.Messages.ModbusMasterComponent(
                ev.UniqueId,
                ev.Name,
                ev.Content.DisplayName,
                ev.Content.PluginUrn,
                ev.ConnectableComponents.Select(Translator.To).ToImmutableArray(),
                ev.MaxCount.Match<int?>(i => i, () => null))));
        }

        /// <summary>
        /// Forwards the detection event to the orchestrator unchanged rather than publishing it.
        /// </summary>
        private static Task HandleAsTransactional(MultipleUartUsageDetected ev, IAgent orchestrator)
        {
            return orchestrator.Send(ev);
        }

        /// <summary>
        /// Slave devices, TCP servers and UARTs are published without connectable components or a
        /// max count.
        /// </summary>
        private Task HandleAsTransactional(ModbusSlaveDeviceAdded ev)
        {
            return _messageBus.Send(new ComponentOpenedEvent(new ProjectTree.Messages.ModbusSlaveDeviceComponent(
                ev.UniqueId,
                ev.Name,
                ev.Content.DisplayName,
                ev.Content.PluginUrn
            )));
        }

        private Task HandleAsTransactional(TcpServerAdded ev)
        {
            return _messageBus.Send(new ComponentOpenedEvent(new ProjectTree.Messages.TcpServerComponent(
                ev.UniqueId,
                ev.Name,
                ev.Content.DisplayName,
                ev.Content.PluginUrn
            )));
        }

        private Task HandleAsTransactional(UartAdded ev)
        {
            return _messageBus.Send(new ComponentOpenedEvent(new ProjectTree.Messages.UartComponent(
                ev.UniqueId,
                ev.Name,
                ev.Content.DisplayName,
                ev.Content.PluginUrn
            )));
        }

        /// <summary>
        /// The returned handler opens the saved children under the new slave's UniqueId. Failures
        /// are reported to the orchestrator as ProjectOpeningFailed instead of propagating.
        /// </summary>
        private Func<ModbusSlaveAdded, Task> HandleModBusSlaveAdded(
            FList<DeserializedProjectComponentData> children,
            Func<string, string> getAbsolutePath,
            string deviceTargetUId,
            Guid deviceUId,
            Func<Task> incrementFunc,
            IAgent orchestrator)
        {
            return ev => OpenDeserializedChildrenComponents(
                    children,
                    ev.UniqueId,
                    getAbsolutePath,
                    deviceTargetUId,
                    deviceUId,
                    incrementFunc,
                    orchestrator)
                .ForwardExceptions(e => orchestrator.Send(new ProjectOpeningFailed()));
        }

        /// <summary>
        /// Same as the slave version, but receives the master's id directly from the
        /// ModbusMasterAdded event.
        /// </summary>
        private Task HandleModbusMasterAdded(
            FList<DeserializedProjectComponentData> children,
            Guid masterUId,
            Func<string, string> getAbsolutePath,
            string deviceTargetUId,
            Guid deviceUId,
            Func<Task> incrementFunc,
            IAgent orchestrator)
        {
            return OpenDeserializedChildrenComponents(
                    children,
                    masterUId,
                    getAbsolutePath,
                    deviceTargetUId,
                    deviceUId,
                    incrementFunc,
                    orchestrator)
                .ForwardExceptions(e => orchestrator.Send(new ProjectOpeningFailed()));
        }

        /// <summary>
        /// Requires exactly one connector. SingleOrDefault throws on several, and an empty list
        /// throws InvalidOperationException through the null check.
        /// </summary>
        private ModbusMasterComponent CreateModbusMaster(Guid uniqueId, DeviceTarget deviceTarget, Component targetComponent, ComponentFileNames fileNames)
        {
            return new ModbusMasterComponent(uniqueId, 
                new ComponentEditorInfo(Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()), 
                fileNames.ComponentName, 
                targetComponent.Id, 
                fileNames,
                new ProjectComponentPort(
                    _createPortService.CreateByConnector<NewProjectComponent, NewProjectComponentSnapshot>(
                        targetComponent.Connectors.SingleOrDefault() ?? throw new InvalidOperationException(), 
                        deviceTarget)));
        }

        /// <summary>
        /// The port is chosen from the modification name and the target component rather than from
        /// a connector.
        /// </summary>
        private ModbusSlaveComponent CreateModbusSlave(Guid uniqueId, DeviceTarget deviceTarget, Component targetComponent, ComponentFileNames fileNames, string modificationName)
        {
            return new ModbusSlaveComponent(uniqueId, 
                new ComponentEditorInfo(Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()), 
                fileNames.ComponentName, 
                targetComponent.Id, 
                fileNames,
                new ProjectComponentPort(
                    _createPortService.CreatePortBy<NewProjectComponent, NewProjectComponentSnapshot>(
                        modificationName, 
                        deviceTarget, 
                        targetComponent)));
        }
        
        /// <summary>
        /// UART, slave device and TCP server components carry the editor info, name, target id and
        /// files, but no port.
        /// </summary>
        private static UartInterface CreateUartInterface(Guid componentUId, Component targetComponent, ComponentFileNames fileNames)
        {
            return new UartInterface(componentUId, 
                new ComponentEditorInfo(Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()), 
                fileNames.ComponentName, 
                targetComponent.Id, 
                fileNames);
        }
        
        private static ModbusSlaveDeviceComponent CreateModbusSlaveDevice(Guid componentUId, 
            Component targetComponent, ComponentFileNames fileNames)
        {
            return new ModbusSlaveDeviceComponent(componentUId, 
                new ComponentEditorInfo(Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()), 
                fileNames.ComponentName, 
                targetComponent.Id, 
                fileNames);
        }
        
        private static TcpServerInterface CreateTcpServer(Guid componentUId, 
            Component targetComponent, ComponentFileNames fileNames)
        {
            return new TcpServerInterface(componentUId, 
                new ComponentEditorInfo(Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()), 
                fileNames.ComponentName, 
                targetComponent.Id, 
                fileNames);
        }

        /// <summary>
        /// An empty child list ends here without loading anything. Otherwise the device target is
        /// reloaded by id, throwing when it is missing, and the children open under
        /// parentComponentUId with the same incrementFunc. Their stored updates therefore count
        /// toward the same trigger.
        /// </summary>
        private Task OpenDeserializedChildrenComponents(
            FList<DeserializedProjectComponentData> children, 
            Guid parentComponentUId, 
            Func<string, string> getAbsolutePath, 
            string deviceTargetUId, 
            Guid deviceUId, 
            Func<Task> incrementFunc,
            IAgent orchestrator)
        {
            return Some(Unit.Default)
                .Where(_ => !children.IsEmpty)
                .Tap(_ => _deviceTargetRepo.Ask(new LoadDeviceTargetByUniqueId(deviceTargetUId))
                    .AsOption()
                    .IfNone(() => throw new InvalidOperationException())
                    .Tap(deviceTarget  => OpenDeserializedComponents(
                        children,
                        deviceTarget,
                        getAbsolutePath,
                        parentComponentUId,
                        deviceUId,
                        incrementFunc,
                        orchestrator)))
                .Ignore();
        }

        /// <summary>
        /// Returns a resolver that joins the directory from GetFilePath with a saved name, so
        /// "C:\p" and "a.cfg" give "C:\p\a.cfg". A name that is already rooted is returned
        /// unchanged by Path.Combine.
        /// </summary>
        private static Func<string, string> GetAbsolutePath(SingleFileName projectFileName)
        {
            // Computed once, so every call of the returned resolver reuses it.
            var path = projectFileName.GetFilePath();
            return fileName => Path.Combine(path, fileName);
        }

        private Task<(Component targetComponent, ComponentFileNames fileNames)> GetComponent(
            DeserializedProjectComponentData data,
            string deviceTargetUId,
            Func<string, string> getAbsolutePath)
        {
            // A missing component throws InvalidOperationException whose message is the resource
            // text formatted with the target component id. The saved file names are made absolute
            // before ComponentFileNames.ByCondition applies the existence check.
            return _deviceTargetRepo.Ask<Component>(new LoadComponentById(data.TargetComponentId, deviceTargetUId))
                .AsOption()
                .Match(component =>
                    (
                        component,
                        ComponentFileNames.ByCondition(
                            data.FileNames.Select(getAbsolutePath), _fileSystemManager.ExistFile)
                    ), 
                    () => throw new InvalidOperationException(string.Format(Properties.Resources.TargetComponentNotFound, data.TargetComponentId)));
        }
        
        /// <summary>
        /// Counts each top-level entry plus its direct children. With entries A (children x, y) and
        /// B (no children), the total is 1 + 2 + 1 = 4. An empty list yields 0, which Handle treats
        /// as immediate completion.
        /// </summary>
        private static int CalculateCommunicationCount(FList<DeserializedProjectComponentData> communications)
        {
            var count = 0;
            var current = communications;
            while (!current.IsEmpty)
            {
                count++;
                // Only the head's own Children list is walked; grandchildren add nothing to the
                // count.
                var child = current.Head.Children;
                while (!child.IsEmpty)
                {
                    count++;
                    child = child.Tail;
                }
                current = current.Tail;
            }
            
            return count;
        }
    }
}
