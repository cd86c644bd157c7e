/*
 * Converts between domain types and message types. It covers program links in both directions,
 * built components into buildable or plain project components, and connectable components. It also
 * turns device target snapshots into a TargetsLoadedEvent. ToDeviceTargetComponent expands a
 * device target component into a tree of TargetComponent by walking its connectors recursively and
 * resolving each one against the same DeviceTarget. All members are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using FunctionalProgramming;
using MessageBus;
using PluginsBridge.Messages;
using ProjectBuilding.Messages;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages;
using ProjectTree.Messages.Events;
using ProgramLink = ProjectTree.Application.Domain.Project.ProgramLink;

namespace ProjectTree.Application;

public static class Translator
{
    internal static ProgramLink From(PluginsBridge.Messages.ProgramLink link)
    {
        return new ProgramLink(link.ProgramName, link.Order);
    }

    internal static PluginsBridge.Messages.ProgramLink To(ProgramLink link)
    {
        return new PluginsBridge.Messages.ProgramLink(link.ProgramName, link.Order);
    }
    
    internal static BuildableProjectComponent ToBuildableProjectComponent(BuildedProjectComponent buildedComponent)
    {
        // Optional values are flattened for the buildable form: a missing visual connector id
        // becomes a null string and a missing parent UId becomes a null Guid?.
        return new BuildableProjectComponent(
            buildedComponent.ComponentUId,
            buildedComponent.TargetComponentId,
            buildedComponent.VisualConnectorId.GetOrElse((string?)null),
            buildedComponent.PluginUrn,
            buildedComponent.ParentComponentUId.Match<Guid?>(
                onSome: parentUId => parentUId,
                onNone: () => null));
    }
    
    internal static ProjectComponent ToProjectComponent(BuildedProjectComponent buildedComponent)
    {
        // Only the UId and plugin Urn survive; the other built fields are dropped.
        return new ProjectComponent(
            buildedComponent.ComponentUId,
            buildedComponent.PluginUrn);
    }
    
    internal static TargetsLoadedEvent ToTargetsLoadedEvent(IEnumerable<DeviceTargetSnapshot> targets)
    {
        var loadedTargets = new List<ProjectTree.Messages.DeviceTarget>();
        
        foreach (var target in targets.Select(To)) 
        { 
            loadedTargets.Add(target); 
        }
        
        // The array comes straight from ToArray and is referenced nowhere else, so wrapping it
        // without a copy leaves the event's contents fixed.
        return new TargetsLoadedEvent(ImmutableCollectionsMarshal.AsImmutableArray(loadedTargets.ToArray()));
    }

    internal static ProjectTree.Messages.ConnectableComponent To(ProjectTree.Application.Domain.Project.ConnectableComponent connectableComponent)
    {
        return new ProjectTree.Messages.ConnectableComponent(
            connectableComponent.TargetComponentId,
            connectableComponent.Name,
            connectableComponent.DisplayName);
    }
    
    internal static TargetComponent ToDeviceTargetComponent(ProjectTree.Application.Domain.DeviceTarget.Component component, ProjectTree.Application.Domain.DeviceTarget.DeviceTarget deviceTarget)
    {
        // The children are produced lazily by SelectMany, so the connector lookups below, and
        // their exceptions, run when that sequence is enumerated rather than at this call.
        return new TargetComponent(
            component.ContentSource,
            component.Connectors.SelectMany(connector 
                => ToDeviceTargetComponents(connector, deviceTarget)));
    }
    
    private static IEnumerable<TargetComponent> ToDeviceTargetComponents(BaseConnector connector, ProjectTree.Application.Domain.DeviceTarget.DeviceTarget deviceTarget)
    {
        // A fixed connector yields exactly one child, and slot and var connectors yield every
        // connectable component of their group, possibly none. Any other connector type throws
        // InvalidOperationException.
        return connector switch
        {
            FixConnector fixConnector => [From(fixConnector, deviceTarget)],
            SlotConnector slotConnector => From(slotConnector, deviceTarget),
            VarConnector varConnector => From(varConnector, deviceTarget),
            _ => throw new InvalidOperationException()
        };
    }

    private static TargetComponent From(FixConnector fixConnector, ProjectTree.Application.Domain.DeviceTarget.DeviceTarget deviceTarget)
    {
        // Throws InvalidOperationException when the connector has no default component id or the
        // device target has no component with it. Otherwise the found component is expanded
        // through its own connectors, so depth follows the connector tree and stops at components
        // without connectors.
        return deviceTarget
            .FindComponentById(fixConnector.ConnectedByDefaultComponentId ?? throw new InvalidOperationException())
            .Match(
                connectable => new TargetComponent(
                    connectable.ContentSource,
                    connectable.Connectors.SelectMany(
                        c => ToDeviceTargetComponents(c, deviceTarget))),
                () => throw new InvalidOperationException());
    }

    private static IEnumerable<TargetComponent> From(VarConnector varConnector, ProjectTree.Application.Domain.DeviceTarget.DeviceTarget deviceTarget)
    {
        // Each connectable component found for the group becomes one child and is expanded
        // recursively in turn.
        return deviceTarget.FindConnectableComponents(varConnector.ConnectionsGroup)
            .Select(connectable 
                => new TargetComponent(
                    connectable.ContentSource,
                    connectable.Connectors.SelectMany(c => ToDeviceTargetComponents(c, deviceTarget))));
    }
    
    private static IEnumerable<TargetComponent> From(SlotConnector slotConnector, ProjectTree.Application.Domain.DeviceTarget.DeviceTarget deviceTarget)
    {
        // Handled exactly like a var connector: one recursively expanded child per connectable
        // component in the group.
        return deviceTarget.FindConnectableComponents(slotConnector.ConnectionsGroup)
            .Select(connectable 
                => new TargetComponent(
                    connectable.ContentSource,
                    connectable.Connectors.SelectMany(c => ToDeviceTargetComponents(c, deviceTarget))));
    }

    private static ProjectTree.Messages.DeviceTarget To(DeviceTargetSnapshot snapshot)
    {
        // Only the name of each modification is kept, in the snapshot's order.
        return new ProjectTree.Messages.DeviceTarget(
            snapshot.Metadata.TargetUniqueId,
            snapshot.Metadata.DisplayName,
            snapshot.FileName,
            snapshot.Modifications.Select(modification => modification.Name).ToImmutableList());
    }
}
