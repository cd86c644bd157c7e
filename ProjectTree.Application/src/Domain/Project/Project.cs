/*
 * Keeps one automation project as an aggregate that handles commands and records domain events.
 * The project holds at most one controller device, whose tree holds tasks, task managers, POUs and
 * Modbus components, and a separate list of configurator devices. Commands reach the private
 * Handle overloads through the handlers that RegisterCommands adds in both constructors. Most
 * handlers check that the device exists and that its id matches the command, then change the tree
 * and record the events it returns. When the first component of a connected kind is added, a
 * handler also records the recomputed storage paths. Snapshots round-trip the whole state through
 * CreateSnapshot and the snapshot constructor.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Events.ModbusMaster.Serial;
using ProjectTree.Application.Domain.Events.ModbusMaster.Tcp;
using ProjectTree.Application.Domain.Events.ModbusSlave;
using ProjectTree.Application.Domain.Exceptions;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Serial;
using ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Tcp;
using System.Collections.Immutable;
using ProjectTree.Application.Properties;
using System.Runtime.CompilerServices;
using static FunctionalProgramming.Prelude;
using Tcp = ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Tcp;
using Serial = ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Serial;

namespace ProjectTree.Application.Domain.Project
{
    internal sealed class Project : AggregateRoot<Guid>
    {
        /// <summary>
        /// Set only by the constructors and copied unchanged into every snapshot; no handler here
        /// changes it.
        /// </summary>
        private readonly FList<string> _targetUniqueIds;
        /// <summary>
        /// Holds at most one controller device. It starts empty for a new project, and only the
        /// AddDevice handler fills it, and only while it is still empty.
        /// </summary>
        private Option<DeviceComponent> _deviceComponent;
        /// <summary>
        /// Configurator devices sit outside the controller's tree, so lookups by id through
        /// GetComponentByUId never reach them. New ones are put at the front of the list.
        /// </summary>
        private FList<ConfiguratorDeviceComponent> _configuratorDevices;

        public override Guid UniqueId { get; }
        public MetaData MetaData { get; }

        /// <summary>
        /// A new project starts with no device and no configurator devices. Handlers must be
        /// registered here as well as in the snapshot constructor, or commands sent to a new
        /// project would have no handler.
        /// </summary>
        internal Project(Guid uniqueId, MetaData metaData, FList<string> targetUniqueIds)
        {
            UniqueId = uniqueId;
            MetaData = metaData;

            _targetUniqueIds = targetUniqueIds;
            _configuratorDevices = FList<ConfiguratorDeviceComponent>.Empty;

            RegisterCommands();
        }

        /// <summary>
        /// Rebuilds the live device and configurator components from their snapshots. It reads the
        /// same fields that CreateSnapshot writes, so a snapshot taken and reloaded gives back an
        /// equal tree.
        /// </summary>
        public Project(ProjectSnapshot snapshot)
        {
            _targetUniqueIds = snapshot.TargetRootComponentIds;

            UniqueId = snapshot.UniqueId;
            MetaData = snapshot.MetaData;

            _deviceComponent = snapshot.Device.Map(device => device.CreateComponent()).OrElse(None);
            _configuratorDevices = snapshot.ConfiguratorDevices.Select(device => device.CreateComponent());

            RegisterCommands();
        }

        /// <summary>
        /// Turns the device, if there is one, and every configurator into snapshots. An absent
        /// device stays absent in the snapshot.
        /// </summary>
        internal ProjectSnapshot CreateSnapshot()
        {
            return new ProjectSnapshot(
                    UniqueId,
                    MetaData,
                    _deviceComponent.Map(c => c.CreateSnapshot()).OrElse(None),
                    _targetUniqueIds,
                    _configuratorDevices.Select(c => c.CreateSnapshot()));
        }

        /// <summary>
        /// Gives the editor content only when the component exists and implements
        /// IEditableComponent. A missing component or one that isn't editable both give no result,
        /// not an exception.
        /// </summary>
        internal Option<ComponentEditorInfo> FindComponentEditorInfo(Guid componentUId)
        {
            var project = GetComponentByUId(componentUId);

            return project.Bind(component => (component as IEditableComponent).AsOption().Map(c => c.Content));
        }

        /// <summary>
        /// Throws InvalidOperationException when there is no device. Otherwise it looks the id up
        /// with the device's FindComponentBy and returns the ids of the component's direct
        /// children. It returns an empty array when nothing matches or when the match isn't
        /// composite.
        /// </summary>
        internal IEnumerable<Guid> FindConnectedComponentUIdsBy(Guid compositeComponentUId)
        {
            var component = _deviceComponent.GetOrElse(() => throw new InvalidOperationException()).FindComponentBy(compositeComponentUId);

            return component.Match(
                compositeComponent =>
                {

                    var composite = Some(compositeComponent).Map(c => c as ICompositeProjectComponent);

                    return composite.Match(
                            composite => composite.GetComponents().Select(c => c.UniqueId),
                            () => Array.Empty<Guid>());
                },
                () => Array.Empty<Guid>());
        }

        /// <summary>
        /// Throws InvalidOperationException both when there is no device and when the given id
        /// isn't the device's own id. Ids of components inside the tree never match here.
        /// </summary>
        internal string GetDeviceModificationIdBy(Guid deviceComponentUId)
        {
            var component = _deviceComponent.OrElse(() => throw new InvalidOperationException())
                                            .Where(device => device.UniqueId == deviceComponentUId);

            return component.Match(device => device.ModificationId, () => throw new InvalidOperationException());
        }

        /// <summary>
        /// Matches on the id of the device's connection settings, not on the device id. It throws
        /// on no device or on a mismatch, like the method above.
        /// </summary>
        internal string GetDeviceModificationIdByConnectionSettings(Guid connectionSettingsUId)
        {
            var component = _deviceComponent.OrElse(() => throw new InvalidOperationException())
                                            .Where(device => device.GetConnectionSettings().UniqueId == connectionSettingsUId);

            return component.Match(device => device.ModificationId, () => throw new InvalidOperationException());
        }

        /// <summary>
        /// A project with no device builds to an empty list, not an error.
        /// </summary>
        internal FList<BuildedProjectComponent> Build()
        {
            return _deviceComponent
                .Map(d => d.Build())
                .GetOrElse(() => FList<BuildedProjectComponent>.Empty);
        }

        internal FList<string> FindConfiguratorDeviceInstanceNames()
        {
            return _configuratorDevices.Select(component => component.InstanceName);
        }

        /// <summary>
        /// Checks names in two separate groups: the device together with every component in its
        /// tree, and then the configurator devices on their own. So a configurator that shares a
        /// name with a task is not reported. The two resulting id lists are joined, with the device
        /// group first.
        /// </summary>
        internal FList<Guid> FindComponentsWithIntersectingNames()
        {
            return _deviceComponent
                .Match(
                    device => IntersectingInstanceNames(FList<NewProjectComponent>.Empty
                                                               .AddFirst(device)
                                                               .AddRangeLast(device.FindComponentsBy(_ => true).ToFList())),
                    () => FList<Guid>.Empty)
                .AddRangeLast(IntersectingInstanceNames(_configuratorDevices));

        }

        /// <summary>
        /// Groups by instance name, ignoring case, and returns every member of each group that has
        /// more than one. For example, names "Main", "main" and "Aux" give the ids of both "Main"
        /// and "main", and nothing for "Aux".
        /// </summary>
        private static FList<Guid> IntersectingInstanceNames(IEnumerable<NewProjectComponent> components)
        {
            return components.GroupBy(component => component.InstanceName, StringComparer.OrdinalIgnoreCase)
                             .Where(group => group.Count() > 1)
                             .SelectMany(group => group.Select(component => component.UniqueId))
                             .ToFList();
        }

        /// <summary>
        /// Throws InvalidOperationException when the parent doesn't exist or isn't composite. Only
        /// the composite's own CanAddComponent decides success or failure in the Result.
        /// </summary>
        internal Result<Unit> CanAddComponent(Guid parentComponentUId, string targetComponentId)
        {
            var component = GetComponentByUId(parentComponentUId).ThrowIfNone<InvalidOperationException>();

            return component.Map(component => component as ICompositeProjectComponent)
                            .ThrowIfNone<InvalidOperationException>()
                            .Map(component => component.CanAddComponent(targetComponentId))
                            .Unwrap();
        }


        /// <summary>
        /// Hands the count to the task's CanLinkPrograms, which decides whether that many more
        /// program links fit.
        /// </summary>
        internal Result<Unit> CanLinkProgramsToTask(Guid taskComponentUId, int count)
        {
            var component = GetComponentByUId(taskComponentUId);

            return component.Map(component => component as TaskComponent)
                            .Map(task => task.CanLinkPrograms(count))
                            .Unwrap();
        }

        /// <summary>
        /// Configurators are tried first, then the device tree. A missing component throws
        /// InvalidOperationException. A component that isn't ISavableComponent throws
        /// NotImplementedException, with a message naming its type and the interface.
        /// </summary>
        internal ComponentFileNames FindComponentFileNamesBy(Guid componentUId)
        {
            var component = FindConfiguratorDeviceOrComponentBy(componentUId);

            return component.ThrowIfNone<InvalidOperationException>()
                            .Bind(component => (component as ISavableComponent).AsOption().ThrowIfNone<NotImplementedException>(() => new NotImplementedException(string.Format(Resources.NotImplementedInterface, component.GetType(), nameof(ISavableComponent)))))
                            .Map(component => component.FileNames)
                            .Unwrap();
        }

        /// <summary>
        /// Configurators are tried first, then the device tree, like ChangeComponentInstanceName
        /// does. An unknown id throws InvalidOperationException.
        /// </summary>
        internal string FindComponentInstanceNameBy(Guid componentUId)
        {
            return FindConfiguratorDeviceOrComponentBy(componentUId)
                .ThrowIfNone<InvalidOperationException>()
                .Map(component => component.InstanceName)
                .Unwrap();
        }

        private Option<NewProjectComponent> FindConfiguratorDeviceOrComponentBy(Guid componentUId) =>
            _configuratorDevices.SingleOrDefault(d => d.UniqueId == componentUId).AsOption<NewProjectComponent>()
                .OrElse(() => GetComponentByUId(componentUId));

        /// <summary>
        /// Each command type is tied to the Handle overload with that parameter type, and the
        /// compiler picks the overload. A new command needs both a Handle overload and a line here.
        /// </summary>
        private void RegisterCommands()
        {
            RegisterHandler<ChangeComponentFileNames>(Handle);
            RegisterHandler<AddTaskManager>(Handle);
            RegisterHandler<AddPou>(Handle);
            RegisterHandler<AddProgram>(Handle);
            RegisterHandler<AddFunction>(Handle);
            RegisterHandler<AddFunctionBlock>(Handle);
            RegisterHandler<AddTask>(Handle);
            RegisterHandler<AddDevice>(Handle);
            RegisterHandler<ChangeComponentInstanceName>(Handle);
            RegisterHandler<RemovePouComponent>(Handle);
            RegisterHandler<RemoveTaskComponent>(Handle);
            RegisterHandler<RemoveCommunicationComponent>(Handle);
            RegisterHandler<LinkProgramsToTask>(Handle);
            RegisterHandler<UnlinkProgramFromTask>(Handle);
            RegisterHandler<AddCommunication>(Handle);
            RegisterHandler<UpdateProgramLinkOrder>(Handle);
            RegisterHandler<Commands.ModbusSlave.AddSlave>(Handle);

            RegisterHandler<AddUartInterface>(Handle);
            RegisterHandler<AddTcpServer>(Handle);
            RegisterHandler<Tcp.AddMaster>(Handle);
            RegisterHandler<Serial.AddMaster>(Handle);
            RegisterHandler<Tcp.AddSlave>(Handle);
            RegisterHandler<AddConfiguratorDevice>(Handle);
            RegisterHandler<AddUart>(Handle);
            RegisterHandler<Serial.AddSlave>(Handle);
            RegisterHandler<RemoveConfiguratorDevice>(Handle);
        }

        /// <summary>
        /// The device is added even when its file names are invalid. In that case the problem is
        /// reported as an InvalidConfiguratorDeviceAdded event that carries the exception, instead
        /// of being thrown. The snapshot is taken after the device is put at the front of the list.
        /// </summary>
        private void Handle(AddConfiguratorDevice c)
        {
            Some(c.AddingComponent)
              .Tap(component =>
              {
                  _configuratorDevices = _configuratorDevices.AddFirst(component);
              })
              .Map(component => component.CreateSnapshot())
              .Tap(snapshot =>
              {
                  if (snapshot.FileNames is InvalidComponentFileNames)
                  {
                      RecordEvent(new InvalidConfiguratorDeviceAdded(snapshot, new ComponentFileNamesException(Resources.InvalidComponentFileNames)));
                  }
                  else
                  {
                      RecordEvent(new ConfiguratorDeviceAdded(snapshot));
                  }
              });
        }

        /// <summary>
        /// SingleOrDefault throws if two configurators share the id. The null coalesce throws
        /// InvalidOperationException when none matches. Removal records no event.
        /// </summary>
        private void Handle(RemoveConfiguratorDevice c)
        {
            _configuratorDevices = _configuratorDevices.Remove(_configuratorDevices.SingleOrDefault(component => component.UniqueId == c.ComponentUId) ?? throw new InvalidOperationException());
        }

        /// <summary>
        /// The device must exist and its id must equal the command's device id, or
        /// InvalidOperationException is thrown. Every event returned by the removal is recorded in
        /// order.
        /// </summary>
        private void Handle(RemoveTaskComponent command)
        {

            _deviceComponent
                .OrElse(() => throw new InvalidOperationException())
                .Where(device => device.UniqueId == command.DeviceComponentUid)
                .Match(device => device.RemoveTaskComponentBy(command.ComponentUId).ForEach(RecordEvent), () => throw new InvalidOperationException());
        }
        /// <summary>
        /// Same checks as task removal. The device's own removal logic decides which events come
        /// out.
        /// </summary>
        private void Handle(RemovePouComponent command)
        {
            _deviceComponent
                .OrElse(() => throw new InvalidOperationException())
                .Where(device => device.UniqueId == command.DeviceComponentUid)
                .Match(device => device.RemovePouComponentBy(command.ComponentUId).ForEach(RecordEvent), () => throw new InvalidOperationException());
        }
        /// <summary>
        /// Same device checks as the other removals. The id is compared with Equals rather than ==,
        /// which gives the same result for Guid.
        /// </summary>
        private void Handle(RemoveCommunicationComponent command)
        {
            _deviceComponent
                .OrElse(() => throw new InvalidOperationException())
                .Where(device => device.UniqueId.Equals(command.DeviceComponentUid))
                .Match(device => device.RemoveCommunicationComponentBy(command.ComponentUId).ForEach(RecordEvent), () => throw new InvalidOperationException());
        }

        /// <summary>
        /// Checks only that a device exists, not that its id matches. The connected task managers
        /// are fetched before AddTask runs. When that result is empty, a
        /// ComponentStoragePathsChanged event follows TaskAdded, so the recomputed storage paths
        /// are recorded after the new task is already in the tree.
        /// </summary>
        private void Handle(AddTask command)
        {

            _deviceComponent
                .OrElse(() => throw new InvalidOperationException())
                .Match(device =>
                {
                    // The TaskAdded event carries the maximum number of connectable components, as
                    // a count, and a copy of the task's current program links, along with the
                    // task's snapshot.
                    return Some(device.GetConnectedTaskManagerComponents())
                        .Tap(_ => device.AddTask(command.AddingComponent))
                        .Tap(_ => RecordEvent(new TaskAdded(command.AddingComponent.UniqueId, command.AddingComponent.InstanceName, command.AddingComponent.Content.DisplayName, command.AddingComponent.Content.PluginUrn, command.AddingComponent.TargetComponentId, command.AddingComponent.FileNames, command.AddingComponent.GetMaxConnectableComponents().Count, FList.CreateRange<ProgramLink>(command.AddingComponent.GetLinkedPrograms().ToArray()), command.AddingComponent.CreateSnapshot())))
                        .Where(wasConnected => !wasConnected.Any())
                        .Tap(_ => RecordEvent(new ComponentStoragePathsChanged(GetComponentStorageDirectoryNames(), MetaData.FileName.GetFilePath())));
                },
                                () => throw new InvalidOperationException());
        }

        /// <summary>
        /// Like AddTask, this doesn't compare the device id. The events from the device's
        /// AddProgram are recorded first. The storage-paths event is added only when no POU
        /// components were connected before.
        /// </summary>
        private void Handle(AddProgram c)
        {
            _deviceComponent.ThrowIfNone<InvalidOperationException>().Tap(device =>
            {
                Some(device.GetConnectedPouComponents())
                .Tap(_ => device.AddProgram(c.AddingComponent).ForEach(RecordEvent))
                .Where(wasConnected => !wasConnected.Any())
                .Tap(_ => RecordEvent(new ComponentStoragePathsChanged(GetComponentStorageDirectoryNames(), MetaData.FileName.GetFilePath())));
            });
        }

        /// <summary>
        /// Unlike AddProgram, this filters on the command's device id before throwing, so a wrong
        /// id throws InvalidOperationException. The function is added even when its file names are
        /// invalid. Then the invalid-function event is recorded in place of FunctionAdded, carrying
        /// the exception.
        /// </summary>
        private void Handle(AddFunction c)
        {
            _deviceComponent
                  .Where(d => d.UniqueId == c.DeviceComponentUId)
                  .ThrowIfNone<InvalidOperationException>()
                  .Tap(device =>
                  {
                      // The POU components are fetched before the add, so that the storage-paths
                      // check below reflects whether any POU existed beforehand.
                      Some(device.GetConnectedPouComponents())
                          .Tap(_ => device.AddFunction(c.AddingComponent))
                          .Tap(_ =>
                          {
                              c.AddingComponent.CreateSnapshot()
                                         .AsOption()
                                         .Tap(functionSnapshot =>
                                         {
                                             if (c.AddingComponent.FileNames is InvalidComponentFileNames)
                                             {
                                                 RecordEvent(new InvalidFunctionAdded(functionSnapshot, new ComponentFileNamesException(Resources.InvalidComponentFileNames)));
                                             }
                                             else
                                             {
                                                 RecordEvent(new FunctionAdded(functionSnapshot.InstanceName, functionSnapshot.UniqueId, functionSnapshot.Content, functionSnapshot.FileNames));
                                             }
                                         });
                          })
                          .Where(wasConnected => !wasConnected.Any())
                          .Tap(_ => RecordEvent(new ComponentStoragePathsChanged(GetComponentStorageDirectoryNames(), MetaData.FileName.GetFilePath())));
                  });

        }

        /// <summary>
        /// Mirrors the AddFunction handler for function blocks: device id check, an add that always
        /// happens, and an invalid-or-added event chosen by the type of the file names. There is
        /// also the same first-POU storage-paths event.
        /// </summary>
        private void Handle(AddFunctionBlock c)
        {
            _deviceComponent
                .Where(d => d.UniqueId == c.DeviceComponentUId)
                .ThrowIfNone<InvalidOperationException>()
                .Tap(device =>
                {
                    Some(device.GetConnectedPouComponents())
                        .Tap(_ => device.AddFunctionBlock(c.AddingComponent))
                        .Tap(_ =>
                        {
                            c.AddingComponent.CreateSnapshot()
                                       .AsOption()
                                       .Tap(functionBlockSnapshot =>
                                       {
                                           if (c.AddingComponent.FileNames is InvalidComponentFileNames)
                                           {
                                               RecordEvent(new InvalidFunctionBlockAdded(functionBlockSnapshot,
                                                                                         new ComponentFileNamesException(Resources.InvalidComponentFileNames)));
                                           }
                                           else
                                           {
                                               RecordEvent(new FunctionBlockAdded(functionBlockSnapshot.InstanceName,
                                                                                  functionBlockSnapshot.UniqueId,
                                                                                  functionBlockSnapshot.Content,
                                                                                  functionBlockSnapshot.FileNames));
                                           }
                                       });
                        })
                        .Where(wasConnected => !wasConnected.Any())
                        .Tap(_ => RecordEvent(new ComponentStoragePathsChanged(GetComponentStorageDirectoryNames(),
                                                                               MetaData.FileName.GetFilePath())));
                });
        }

        /// <summary>
        /// Adds the communication container and records one CommunicationsAdded event. It lists the
        /// component types that can later be connected under it.
        /// </summary>
        private void Handle(AddCommunication command)
        {
            _deviceComponent.OrElse(() => throw new InvalidOperationException())
           .Where(device => device.UniqueId == command.DeviceComponentUId)
           .Match(device =>
           {
               device.AddCommunication(command.Component);
               RecordEvent(new CommunicationsAdded(command.DeviceComponentUId, command.Component.UniqueId, command.Component.InstanceName, command.Component.GetConnectableComponents()));
           }, () => throw new InvalidOperationException());
        }

        /// <summary>
        /// Attaches the UART interface to the Modbus slave named by ModbusSlaveUId. The device
        /// returns the events, and they are recorded as they come.
        /// </summary>
        private void Handle(AddUartInterface command)
        {
            _deviceComponent
                .OrElse(() => throw new InvalidOperationException())
                .Where(device => device.UniqueId == command.DeviceComponentUId)
                .Match(device => device.AddModbusUartInterface(command.Interface, command.ModbusSlaveUId).ForEach(RecordEvent), () => throw new InvalidOperationException());
        }

        /// <summary>
        /// The TcpServerAdded event uses the interface's file ComponentName as its name, not an
        /// instance name.
        /// </summary>
        private void Handle(AddTcpServer command)
        {
            _deviceComponent
                    .OrElse(() => throw new InvalidOperationException())
                    .Where(device => device.UniqueId == command.DeviceComponentUId)
                    .Match(device =>
                    {
                        device.AddTcpServer(command.Interface, command.ModbusSlaveUId);
                        RecordEvent(new TcpServerAdded(command.Interface.FileNames.ComponentName, command.Interface.UniqueId, command.Interface.Content));
                    }, () => throw new InvalidOperationException());
        }

        /// <summary>
        /// Records SlaveAdded with the component types that can be connected under the new slave. A
        /// storage-paths event follows it only when no communication components were connected
        /// before the add.
        /// </summary>
        private void Handle(Commands.ModbusSlave.AddSlave command)
        {
            _deviceComponent
                .OrElse(() => throw new InvalidOperationException())
                .Where(device => device.UniqueId == command.DeviceComponentUId)
                .Match(device =>
                {
                    return Some(device.GetConnectedCommunicationComponents())
                    .Tap(_ => device.AddModbusSlave(command.AddingComponent))
                    .Tap(_ =>
                    {
                        RecordEvent(new Events.ModbusSlave.SlaveAdded(
                            command.AddingComponent.FileNames.ComponentName,
                            command.AddingComponent.UniqueId,
                            command.AddingComponent.Content,
                            command.AddingComponent.GetConnectableComponents().ToArray().ToImmutableArray()));
                    })
                    .Where(wasConnected => !wasConnected.Any())
                    .Tap(_ => RecordEvent(new ComponentStoragePathsChanged(GetComponentStorageDirectoryNames(), MetaData.FileName.GetFilePath())));
                },
                () => throw new InvalidOperationException());
        }

        /// <summary>
        /// Same flow as the Modbus slave handler, for a TCP master. The connected communication
        /// components are fetched first, the master is added, then MasterAdded is recorded, with
        /// the storage-paths event only if none were connected.
        /// </summary>
        private void Handle(Tcp.AddMaster command)
        {
            _deviceComponent
                .OrElse(() => throw new InvalidOperationException())
                .Where(device => device.UniqueId == command.DeviceComponentUId)
                .Match(device =>
                {
                    return Some(device.GetConnectedCommunicationComponents())
                    .Tap(_ => device.AddTcpMaster(command.AddingComponent))
                    .Tap(_ =>
                    {
                        RecordEvent(new Events.ModbusMaster.Tcp.MasterAdded(
                            command.AddingComponent.FileNames.ComponentName,
                            command.AddingComponent.UniqueId,
                            command.AddingComponent.Content,
                            command.AddingComponent.GetConnectableComponents().ToArray().ToImmutableArray()));
                    })
                    .Where(wasConnected => !wasConnected.Any())
                    .Tap(_ => RecordEvent(new ComponentStoragePathsChanged(GetComponentStorageDirectoryNames(), MetaData.FileName.GetFilePath())));
                },
                () => throw new InvalidOperationException());
        }

        /// <summary>
        /// Attaches the slave under the TCP master given by ModbusMasterUId. No storage-paths event
        /// is recorded here, since the slave goes under an existing master.
        /// </summary>
        private void Handle(Tcp.AddSlave command)
        {
            _deviceComponent
                .OrElse(() => throw new InvalidOperationException())
                .Where(device => device.UniqueId == command.DeviceComponentUId)
                .ThrowIfNone<InvalidOperationException>()
                .Tap(device => device.AddTcpSlave(command.AddingComponent, command.ModbusMasterUId))
                .Tap(_ =>
                {
                    RecordEvent(new Events.ModbusMaster.Tcp.SlaveAdded(
                        command.AddingComponent.FileNames.ComponentName,
                        command.AddingComponent.UniqueId,
                        command.AddingComponent.Content));
                });
        }

        /// <summary>
        /// Serial counterpart of the TCP master handler. A wrong device id throws
        /// InvalidOperationException before anything is added.
        /// </summary>
        private void Handle(Serial.AddMaster command)
        {
            _deviceComponent
                .OrElse(() => throw new InvalidOperationException())
                .Where(device => device.UniqueId == command.DeviceComponentUId)
                .ThrowIfNone<InvalidOperationException>()
                .Tap(device =>
                {
                    Some(device.GetConnectedCommunicationComponents())
                    .Tap(_ => device.AddSerialMaster(command.AddingComponent))
                    .Tap(_ =>
                    {
                        RecordEvent(new Events.ModbusMaster.Serial.MasterAdded(
                            command.AddingComponent.FileNames.ComponentName,
                            command.AddingComponent.UniqueId,
                            command.AddingComponent.Content,
                            command.AddingComponent.GetConnectableComponents().ToArray().ToImmutableArray()));
                    })
                    .Where(wasConnected => !wasConnected.Any())
                    .Tap(_ => RecordEvent(new ComponentStoragePathsChanged(GetComponentStorageDirectoryNames(), MetaData.FileName.GetFilePath())));
                });
        }

        /// <summary>
        /// The device receives the master id and the connection groups, and produces all the events
        /// for the new UART.
        /// </summary>
        private void Handle(Serial.AddUart command)
        {
            _deviceComponent
                .OrElse(() => throw new InvalidOperationException())
                .Where(device => device.UniqueId == command.DeviceComponentUId)
                .ThrowIfNone<InvalidOperationException>()
                .Tap(device => device.AddSerialUartInterface(command.AddingComponent, command.MasterUId, command.ConnectionGroups).ForEach(RecordEvent));
        }

        /// <summary>
        /// Like the serial UART handler, all events come from the device's AddSerialSlave.
        /// </summary>
        private void Handle(Serial.AddSlave command)
        {
            _deviceComponent
                .OrElse(() => throw new InvalidOperationException())
                .Where(device => device.UniqueId == command.DeviceComponentUId)
                .ThrowIfNone<InvalidOperationException>()
                .Tap(device => device.AddSerialSlave(command.AddingComponent, command.MasterUId, command.ConnectionGroups).ForEach(RecordEvent));
        }

        /// <summary>
        /// Checks only that a device exists. The device finds the task by TaskComponentUId and
        /// returns the link events.
        /// </summary>
        private void Handle(LinkProgramsToTask c)
        {
            _deviceComponent.ThrowIfNone<InvalidOperationException>().Tap(device => device.LinkProgramsToTask(c.ProgramLinks, c.TaskComponentUId).ForEach(RecordEvent));
        }

        /// <summary>
        /// Unlinks one program link from the task. Any events the device returns are recorded in
        /// order.
        /// </summary>
        private void Handle(UnlinkProgramFromTask c)
        {
            _deviceComponent.ThrowIfNone<InvalidOperationException>().Map(device => device.UnlinkProgramFromTask(c.ProgramLink, c.TaskComponentUId)).Tap(events => events.ForEach(RecordEvent));
        }

        /// <summary>
        /// Throws only when there is no device. This handler records no event of its own.
        /// </summary>
        private void Handle(UpdateProgramLinkOrder c)
        {
            _deviceComponent.Match(device => device.UpdateProgramLinkOrder(c.TaskComponentUId, c.ProgramInstanceName, c.OldOrder, c.NewOrder), () => throw new InvalidOperationException());
        }

        /// <summary>
        /// Adds the POU container to the matching device and records PouAdded, with the component
        /// types that can be connected under it.
        /// </summary>
        private void Handle(AddPou c)
        {
            _deviceComponent.OrElse(() => throw new InvalidOperationException())
                            .Where(device => device.UniqueId == c.DeviceComponentUId)
                            .Match(device =>
                            {
                                device.AddPou(c.Component);
                                RecordEvent(new PouAdded(c.DeviceComponentUId, c.Component.UniqueId, c.Component.InstanceName, c.Component.GetConnectableComponents()));
                            }, () => throw new InvalidOperationException());
        }

        /// <summary>
        /// Same pattern as AddPou. The connectable types come from FindConnectableComponents
        /// instead of GetConnectableComponents.
        /// </summary>
        private void Handle(AddTaskManager c)
        {
            _deviceComponent.OrElse(() => throw new InvalidOperationException())
                            .Where(device => device.UniqueId == c.DeviceComponentUId)
                            .Match(device =>
                            {
                                device.AddTaskManager(c.Component);
                                RecordEvent(new TaskManagerAdded(c.DeviceComponentUId, c.Component.UniqueId, c.Component.InstanceName, c.Component.FindConnectableComponents()));
                            }, () => throw new InvalidOperationException());
        }

        /// <summary>
        /// A project holds only one device, so a second AddDevice throws InvalidOperationException.
        /// The field is set before the two events, so that the storage-path list already includes
        /// the new device and its connection settings.
        /// </summary>
        private void Handle(AddDevice c)
        {
            _deviceComponent.Match(
                _ => throw new InvalidOperationException(),
                () =>
                {
                    _deviceComponent = c.Component;

                    RecordEvent(new DeviceAdded(c.Component.CreateSnapshot()));
                    RecordEvent(new ComponentStoragePathsChanged(GetComponentStorageDirectoryNames(), MetaData.FileName.GetFilePath()));
                });
        }

        /// <summary>
        /// Configurators are tried first and are checked only against other configurators. If the
        /// id isn't a configurator, the component is looked up in the device tree, must be savable,
        /// and is checked only against that tree. Names are compared case-sensitively with the
        /// current culture. So renaming a task to "Pump" throws ComponentNameIntersectionException
        /// if another savable in the tree is named "Pump", but not if only a configurator is. An
        /// unknown id throws InvalidOperationException.
        /// </summary>
        private void Handle(ChangeComponentFileNames c)
        {
            _configuratorDevices.SingleOrDefault(d => d.UniqueId == c.ComponentUId).AsOption().Map(device => (ISavableComponent)device)
            .If(savable => _configuratorDevices.Any(d => d.UniqueId != c.ComponentUId && string.Equals(d.FileNames.ComponentName, c.FileNames.ComponentName, StringComparison.CurrentCulture)),
                _ => throw new ComponentNameIntersectionException(c.FileNames.ComponentName))
            .OrElse(() => GetComponentByUId(c.ComponentUId).Bind(component => (component as ISavableComponent).AsOption().ThrowIfNone<NotImplementedException>(() => new NotImplementedException(string.Format(Resources.NotImplementedInterface, component.GetType(), nameof(ISavableComponent)))))
                .If(savable => _deviceComponent.Map(device => device.FindComponentsBy(IsOtherSavableWithName(savable, c.FileNames.ComponentName)).Any()).GetOrElse(false),
                    _ => throw new ComponentNameIntersectionException(c.FileNames.ComponentName)))
            .ThrowIfNone<InvalidOperationException>()
            .Tap(savable => savable.ChangeFileNames(c.FileNames).ForEach(RecordEvent));
        }

        /// <summary>
        /// Configurators are matched first. Only when none has the id is the rename sent to the
        /// device. That throws InvalidOperationException if there is no device.
        /// </summary>
        private void Handle(ChangeComponentInstanceName command)
        {
            _configuratorDevices
                .SingleOrDefault(d => d.UniqueId == command.ComponentUId)
                .AsOption()
                .Tap(device => device.ChangeInstanceName(command.NewName).ForEach(RecordEvent))
                .IfNone(() =>
                {
                    _deviceComponent.ThrowIfNone<InvalidOperationException>().Tap(device => device.ChangeComponentInstanceNameBy(command.ComponentUId, command.NewName).ForEach(RecordEvent));
                });
        }

        /// <summary>
        /// The device itself matches before its tree is searched. With no device the result is
        /// empty, and configurator devices are never searched.
        /// </summary>
        private Option<NewProjectComponent> GetComponentByUId(Guid componentUId)
        {
            return _deviceComponent.Match(device =>
            {
                var deviceComponent = device.AsOption().Where(d => d.UniqueId == componentUId);

                return deviceComponent.Match(d => (NewProjectComponent)d, () => device.FindComponentBy(componentUId));
            },
            () => (NewProjectComponent)null);
        }

        /// <summary>
        /// Collects the file names of every savable connected POU, task manager and communication
        /// component, plus the device's and its connection settings'. Each is made relative to the
        /// project file's path and mapped through SingleFileName.GetFilePath. Distinct then keeps
        /// one entry per resulting path. With no device the result is empty.
        /// </summary>
        private ImmutableArray<string> GetComponentStorageDirectoryNames()
        {
            return _deviceComponent.Match(device => device.GetConnectedPouComponents()
                                                          .Concat(device.GetConnectedTaskManagerComponents())
                                                          .Concat(device.GetConnectedCommunicationComponents())
                                                          .OfType<ISavableComponent>()
                                                          .Select(savable => savable.FileNames)
                                                          .Concat([device.FileNames])
                                                          .Concat([device.GetConnectionSettings().FileNames])
                                                          .SelectMany(componentFileNames => componentFileNames.GetRelativeFileNames(MetaData.FileName.GetFilePath())
                                                                                                              .Select(relativeFileName => new SingleFileName(relativeFileName).GetFilePath()))
                                                          .Distinct()
                                                          .ToArray()
                                                          .ToImmutableArray(),
                                   () => ImmutableArray<string>.Empty);
        }
        /// <summary>
        /// Builds the predicate used for the file-name conflict check. Components that aren't
        /// savable give false. The component being renamed gives false because it Equals itself.
        /// Any other savable whose ComponentName equals the new name exactly, in the current
        /// culture, gives true.
        /// </summary>
        internal static Func<NewProjectComponent, bool> IsOtherSavableWithName(ISavableComponent savableToUpdate, string name) => component => (component as ISavableComponent).AsOption().Map(savable => !savable.Equals(savableToUpdate) && string.Equals(savable.FileNames.ComponentName, name, StringComparison.CurrentCulture)).GetOrElse(false);

    }
}
