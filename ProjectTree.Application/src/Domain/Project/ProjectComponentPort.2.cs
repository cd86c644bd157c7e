/*
 * Wraps another port over project components and forwards connect, disconnect, listing and
 * snapshot calls to it. Because the base constructor receives the inner port's id and connectable
 * components, the wrapper and the inner port report the same identity and connected list.
 * Snapshots come back wrapped in a ProjectComponentPortSnapshot. It also adds a max-count query
 * that depends on the inner port's concrete type, and a filter over connected components that can
 * be built.
 */
using FunctionalProgramming;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectTree.Application.Domain.Project;

internal sealed class ProjectComponentPort : Port<NewProjectComponent, NewProjectComponentSnapshot>
{
    private readonly Port<NewProjectComponent, NewProjectComponentSnapshot> _portByConnectionType;
    internal ProjectComponentPort(Port<NewProjectComponent, NewProjectComponentSnapshot> portByConnectionType) : base(portByConnectionType.UniqueId,
        portByConnectionType.ConnectableComponents)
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

    internal override ProjectComponentPortSnapshot CreateSnapshot()
    {
        return new ProjectComponentPortSnapshot(_portByConnectionType.CreateSnapshot());
    }

    /// <summary>
    /// A VarPort reports its own optional limit, and a SlotPort can hold at most one component, so
    /// it reports 1. Any other inner port type throws NotSupportedException.
    /// </summary>
    internal Option<int> GetMaxCount()
    {
        return _portByConnectionType switch
        {
            VarPort<NewProjectComponent, NewProjectComponentSnapshot> varPort => varPort.GetMaxCount(),
            SlotPort<NewProjectComponent, NewProjectComponentSnapshot> => 1,
            _ => throw new NotSupportedException()
        };
    }
    internal IEnumerable<IBuildableComponent> GetConnectedBuildableComponents()
    {
        return _portByConnectionType.GetConnectedComponents().OfType<IBuildableComponent>();
    }
}
