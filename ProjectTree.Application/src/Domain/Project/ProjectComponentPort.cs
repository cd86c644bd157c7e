/*
 * Adapts a generic component port so the project tree can treat task connections the same way
 * whatever port backs them. Connect, disconnect, listing and capacity checks pass straight to the
 * wrapped port, which also supplies the unique id. Maximum count and connection group exist only
 * on the concrete VarPort and SlotPort types. Those two members therefore test the wrapped port's
 * runtime type and throw NotSupportedException for any other kind.
 */
using FunctionalProgramming;
using System.Collections.Generic;
using ProjectTree.Application.Domain.Exceptions;
using System;
using System.Linq;
using System.Collections;

namespace ProjectTree.Application.Domain.Project;

internal sealed class ProjectComponentPort : Port<NewProjectComponent, NewProjectComponentSnapshot>
{
    /// <summary>
    /// The only state; every operation reads or changes this port, so the wrapper holds no
    /// connections of its own.
    /// </summary>
    private readonly Port<NewProjectComponent, NewProjectComponentSnapshot> _portByConnectionType;

    internal ProjectComponentPort(
        Port<NewProjectComponent, NewProjectComponentSnapshot> portByConnectionType
    ) : base(portByConnectionType.UniqueId)
    {
        _portByConnectionType = portByConnectionType;
    }

    internal override void ConnectComponent(NewProjectComponent component)
    {
        _portByConnectionType.ConnectComponent(component);
    }

    internal override IEnumerable<NewProjectComponent> GetConnectedComponents()
    {
        return _portByConnectionType.GetConnectedComponents();
    }

    internal override void DisconnectComponent(Func<NewProjectComponent, bool> predicate)
    {
        _portByConnectionType.DisconnectComponent(predicate);
    }

    internal override Result<Unit> CanAddComponent(int count, string displayName)
    {
        return _portByConnectionType.CanAddComponent(count, displayName);
    }

    /// <summary>
    /// The inner snapshot is wrapped rather than returned, so callers get the project-level
    /// snapshot type while all connection data comes from the wrapped port.
    /// </summary>
    internal override ProjectComponentPortSnapshot CreateSnapshot()
    {
        Port<NewProjectComponent, NewProjectComponentSnapshot> port = _portByConnectionType;

        return new ProjectComponentPortSnapshot(port.CreateSnapshot());
    }

    internal override MaxCount GetMaxCount()
    {
        Port<NewProjectComponent, NewProjectComponentSnapshot> port = _portByConnectionType;

        if (port is VarPort<NewProjectComponent, NewProjectComponentSnapshot> variablePort)
        {
            return variablePort.GetMaxCount();
        }

        if (port is SlotPort<NewProjectComponent, NewProjectComponentSnapshot> slotPort)
        {
            return slotPort.GetMaxCount();
        }

        throw new NotSupportedException();
    }

    /// <summary>
    /// Components that do not implement IBuildableComponent are dropped, so
    /// TaskManagerComponent.Build only sees components that can build themselves.
    /// </summary>
    internal IEnumerable<IBuildableComponent> GetConnectedBuildableComponents()
    {
        return _portByConnectionType.GetConnectedComponents().OfType<IBuildableComponent>();
    }

    internal string GetConnectionsGroup()
    {
        Port<NewProjectComponent, NewProjectComponentSnapshot> port = _portByConnectionType;

        if (port is VarPort<NewProjectComponent, NewProjectComponentSnapshot> variablePort)
        {
            return variablePort.ConnectionsGroup;
        }

        if (port is SlotPort<NewProjectComponent, NewProjectComponentSnapshot> slotPort)
        {
            return slotPort.ConnectionsGroup;
        }

        throw new NotSupportedException();
    }
}
