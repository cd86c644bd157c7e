/*
 * Maps domain objects to and from the message types used by the plugin bridge, the build service
 * and the project tree. Most methods copy fields one to one, and optional values are flattened
 * through Match or GetOrElse into nullable values or fallbacks. ToDeviceTargetComponent walks a
 * device target's connector graph recursively. Each connector resolves to components through
 * lookups on the DeviceTarget, and each resolved component's own connectors are expanded the same
 * way. Component snapshots are dispatched by runtime type to their message class. Unknown kinds
 * and unresolvable connector references throw.
 */
using FunctionalProgramming;
using PluginsBridge.Messages;
using ProjectBuilding.Messages;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Events;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;

namespace ProjectTree.Application;

public static class Translator
{
    /// <summary>
    /// ProgramName in the plugin message becomes ProgramInstanceName in the domain, and the reverse
    /// mapping below swaps them back. A round trip therefore keeps both name and order.
    /// </summary>
    internal static Domain.Project.ProgramLink From(PluginsBridge.Messages.ProgramLink link)
        => new Domain.Project.ProgramLink(link.ProgramName, link.Order);

    internal static PluginsBridge.Messages.ProgramLink To(Domain.Project.ProgramLink link)
        => new PluginsBridge.Messages.ProgramLink(link.ProgramInstanceName, link.Order);

    /// <summary>
    /// VisualConnectorId is unwrapped with the parameterless GetOrElse, and an absent
    /// ParentComponentUId becomes a null Guid?. The buildable form therefore carries plain values
    /// instead of optionals.
    /// </summary>
    internal static BuildableProjectComponent ToBuildableProjectComponent(BuildedProjectComponent buildedComponent)
        => new BuildableProjectComponent(buildedComponent.ComponentUId, 
                                         buildedComponent.TargetComponentId, 
                                         buildedComponent.VisualConnectorId.GetOrElse(),
                                         buildedComponent.PluginUrn,
                                         buildedComponent.ParentComponentUId.Match(parentUId => parentUId, () => default(Guid?)));
    
    /// <summary>
    /// Keeps only the unique id and plugin URN; target, connector and parent data are dropped.
    /// </summary>
    internal static ProjectComponent ToProjectComponent(BuildedProjectComponent buildedComponent)
        => new ProjectComponent(buildedComponent.ComponentUId, buildedComponent.PluginUrn);

    /// <summary>
    /// Each snapshot is converted by the private To overload. AsImmutableArray wraps the new array
    /// without copying it, and nothing else keeps a reference to that array.
    /// </summary>
    internal static ProjectTree.Messages.Events.TargetsLoadedEvent ToTargetsLoadedEvent(IEnumerable<DeviceTargetSnapshot> targets)
        => new ProjectTree.Messages.Events.TargetsLoadedEvent(ImmutableCollectionsMarshal.AsImmutableArray(targets.Select(To).ToArray()));

    /// <summary>
    /// An absent MaxCount.Count becomes null in the message, and a present count passes through
    /// unchanged. The other fields are copied as they are.
    /// </summary>
    internal static ProjectTree.Messages.ConnectableComponent To(Domain.Project.ConnectableComponent connectableComponent)
        => new ProjectTree.Messages.ConnectableComponent(connectableComponent.TargetComponentId,
                                             connectableComponent.Name,
                                             connectableComponent.DisplayName,
                                             connectableComponent.MaxCount.Count.Match(i => i, () => default(int?)),
                                             connectableComponent.TargetConnectionGroup);

    /// <summary>
    /// Entry point of the recursive expansion. Each of the root component's connectors yields zero
    /// or more TargetComponent trees, and these are flattened into the root's children. The
    /// sequence is built lazily with SelectMany, so the device-target lookups run only when the
    /// children are enumerated.
    /// </summary>
    internal static TargetComponent ToDeviceTargetComponent(this Domain.DeviceTarget.Component component, DeviceTarget deviceTarget)
        => new TargetComponent(component.ContentSource, component.Connectors.SelectMany(connector => ToDeviceTargetComponents(connector, deviceTarget)));

    /// <summary>
    /// The changed component is converted by the matching To overload, and the result is wrapped in
    /// the event. A configurator device, which the message contract has no component for, is
    /// reported by its new name, id and URN.
    /// </summary>
    internal static ProjectTree.Messages.Events.ComponentNameChangedEvent To(this ComponentRenamed @event)
        => @event.ChangedComponent is ConfiguratorDeviceComponentSnapshot device
            ? new ProjectTree.Messages.Events.ComponentNameChangedEvent(device.FileNames.ComponentName, device.UniqueId, device.Urn)
            : new ProjectTree.Messages.Events.ComponentNameChangedEvent(To(@event.ChangedComponent));

    /// <summary>
    /// Chooses the expansion by connector kind. A fixed connector yields exactly one component,
    /// while slot and var connectors yield every connectable component in their group, possibly
    /// none. Any other connector subtype throws InvalidOperationException.
    /// </summary>
    private static IEnumerable<TargetComponent> ToDeviceTargetComponents(BaseConnector connector, DeviceTarget deviceTarget)
        => connector switch
        {
            FixConnector fixConnector => [From(fixConnector, deviceTarget)],
            SlotConnector slotConnector => From(slotConnector, deviceTarget),
            VarConnector varConnector => From(varConnector, deviceTarget),
            _ => throw new InvalidOperationException(),
        };

    /// <summary>
    /// A fixed connector must name a default component, and that id must resolve in the target. If
    /// either is missing, InvalidOperationException is thrown. The found component is then expanded
    /// recursively through its own connectors.
    /// </summary>
    private static TargetComponent From(FixConnector fixConnector, DeviceTarget deviceTarget)
        => deviceTarget
            .FindComponentById(fixConnector.ConnectedByDefaultComponentId ?? throw new InvalidOperationException())
            .Match(connectable => new TargetComponent(connectable.ContentSource,
                                                      connectable
                                                        .Connectors
                                                        .SelectMany(c => ToDeviceTargetComponents(c, deviceTarget))),
                   () => throw new InvalidOperationException());

    /// <summary>
    /// Every connectable component in the connector's group becomes a child, and each is expanded
    /// recursively. An empty group yields no children and raises no error.
    /// </summary>
    private static IEnumerable<TargetComponent> From(VarConnector varConnector, DeviceTarget deviceTarget)
        => deviceTarget
            .FindConnectableComponentsByGroup(varConnector.ConnectionsGroup)
            .Select(connectable => new TargetComponent(connectable.ContentSource,
                                                       connectable
                                                        .Connectors
                                                        .SelectMany(c => ToDeviceTargetComponents(c, deviceTarget))));

    /// <summary>
    /// Same expansion as for var connectors: a group lookup, one child per match, and recursion
    /// into each match's connectors.
    /// </summary>
    private static IEnumerable<TargetComponent> From(SlotConnector slotConnector, DeviceTarget deviceTarget)
            => deviceTarget
                .FindConnectableComponentsByGroup(slotConnector.ConnectionsGroup)
                .Select(connectable => new TargetComponent(connectable.ContentSource,
                                                           connectable
                                                            .Connectors
                                                            .SelectMany(c => ToDeviceTargetComponents(c, deviceTarget))));

    /// <summary>
    /// Copies the target id, display name and file name. A modification without a display name
    /// falls back to its ModificationId, so a modification m1 with no display name is listed as m1.
    /// </summary>
    private static ProjectTree.Messages.DeviceTarget To(DeviceTargetSnapshot snapshot)
        => new(snapshot.Metadata.TargetUniqueId,
               snapshot.Metadata.DisplayName,
               snapshot.FileName,
               ImmutableCollectionsMarshal.AsImmutableArray(
                   snapshot.Modifications
                       .Select(m => new ProjectTree.Messages.Modification(
                               m.ModificationId,
                               m.DisplayName.GetOrElse(m.ModificationId)))
                       .ToArray()));

    /// <summary>
    /// Program, function block and function messages carry both the component name from FileNames
    /// and the instance name. TCP slave messages carry only the instance name, and the other kinds
    /// carry only the component name. Display name and plugin URN come from EditorInfo or Content,
    /// depending on the snapshot type. Master and Modbus slave messages also include their
    /// connectable components, each mapped by the connectable-component conversion above. File
    /// lists are copied into immutable arrays. Any snapshot type not listed throws
    /// NotSupportedException.
    /// </summary>
    internal static ProjectTree.Messages.ProjectComponent To(this NewProjectComponentSnapshot snapshot)
        => snapshot switch
        {
            ProgramComponentSnapshot prg
                => new ProjectTree.Messages.ProgramComponent(prg.UniqueId,
                                                 prg.FileNames.ComponentName,
                                                 prg.InstanceName,
                                                 prg.EditorInfo.DisplayName,
                                                 prg.EditorInfo.PluginUrn,
                                                 prg.FileNames.GetFileNames().ToImmutableArray()),
            FunctionBlockComponentSnapshot fb
                => new ProjectTree.Messages.FunctionBlockComponent(fb.UniqueId,
                                                       fb.FileNames.ComponentName,
                                                       fb.InstanceName,
                                                       fb.Content.DisplayName,
                                                       fb.Content.PluginUrn,
                                                       fb.FileNames.GetFileNames().ToImmutableArray()),
            FunctionComponentSnapshot fn
                => new ProjectTree.Messages.FunctionComponent(fn.UniqueId,
                                                  fn.FileNames.ComponentName,
                                                  fn.InstanceName,
                                                  fn.Content.DisplayName,
                                                  fn.Content.PluginUrn,
                                                  fn.FileNames.GetFileNames().ToImmutableArray()),
            TaskComponentSnapshot task
                => new ProjectTree.Messages.TaskComponent(task.UniqueId,
                                              task.FileNames.ComponentName,
                                              task.Content.DisplayName,
                                              task.Content.PluginUrn,
                                              task.FileNames.GetFileNames().ToImmutableArray()),
            ModbusSlaveComponentSnapshot modbus
                => new ProjectTree.Messages.ModbusSlaveComponent(modbus.UniqueId,
                                                     modbus.FileNames.ComponentName,
                                                     modbus.EditorInfo.DisplayName,
                                                     modbus.EditorInfo.PluginUrn,
                                                     modbus.ConnectableComponents.Select(To).ToImmutableArray()),
            TcpMasterComponentSnapshot tcpMaster
                => new ProjectTree.Messages.ModbusMaster.TcpMasterComponent(tcpMaster.UniqueId,
                                                                tcpMaster.FileNames.ComponentName,
                                                                tcpMaster.Content.DisplayName,
                                                                tcpMaster.Content.PluginUrn,
                                                                tcpMaster.ConnectableComponents.Select(To).ToImmutableArray()),
            TcpSlaveComponentSnapshot tcpSlave
                => new ProjectTree.Messages.ModbusMaster.SlaveDeviceComponent(tcpSlave.UniqueId,
                                                                  tcpSlave.InstanceName,
                                                                  tcpSlave.Content.DisplayName,
                                                                  tcpSlave.Content.PluginUrn),
            SerialMasterComponentSnapshot serialMaster
                => new ProjectTree.Messages.ModbusMaster.SerialMasterComponent(serialMaster.UniqueId,
                                                                   serialMaster.FileNames.ComponentName,
                                                                   serialMaster.Content.DisplayName,
                                                                   serialMaster.Content.PluginUrn,
                                                                   serialMaster.ConnectableComponents.Select(To).ToImmutableArray()),
            SerialSlaveComponentSnapshot serialSlave
                => new ProjectTree.Messages.ModbusMaster.SerialSlaveComponent(serialSlave.UniqueId,
                                                                  serialSlave.FileNames.ComponentName,
                                                                  serialSlave.EditorInfo.DisplayName,
                                                                  serialSlave.EditorInfo.PluginUrn),
            SerialUartInterfaceSnapshot serialUart
                => new ProjectTree.Messages.ModbusMaster.SerialUartComponent(serialUart.UniqueId,
                                                                 serialUart.FileNames.ComponentName,
                                                                 serialUart.EditorInfo.DisplayName,
                                                                 serialUart.EditorInfo.PluginUrn),
            TcpServerInterfaceSnapshot tcpServer
                => new ProjectTree.Messages.TcpServerComponent(tcpServer.UniqueId,
                                                   tcpServer.FileNames.ComponentName,
                                                   tcpServer.EditorInfo.DisplayName,
                                                   tcpServer.EditorInfo.PluginUrn),
            UartInterfaceSnapshot uart
                => new ProjectTree.Messages.UartComponent(uart.UniqueId,
                                              uart.FileNames.ComponentName,
                                              uart.EditorInfo.DisplayName,
                                              uart.EditorInfo.PluginUrn),
            _ => throw new NotSupportedException(),
        };
}
