/*
 * Represents the POU container in the project tree, a composite node holding programs, functions
 * and function blocks in one ProjectComponentPort with no editor content of its own. It exposes
 * its connectable list as an immutable array and removes children by id, returning a
 * PouComponentRemoved event. It searches its children recursively. Build produces records only for
 * children, passing each one the stored connector id, which their Build methods require.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project;

internal sealed class PouComponent : NewProjectComponent, ICompositeProjectComponent
{
    private readonly ProjectComponentPort _port;
    private readonly string _connectableComponentsVisualConnectorId;
    
    internal PouComponent(Guid uniqueId, string name, ProjectComponentPort pouPort, 
        string connectableComponentsVisualConnectorId) : base(uniqueId, name)
    {
        _port = pouPort;
        _connectableComponentsVisualConnectorId = connectableComponentsVisualConnectorId;
    }

    /// <summary>
    /// Copies the port's list into a fresh array and wraps it without a second copy; the array is
    /// never shared, so the ImmutableArray cannot change behind the caller.
    /// </summary>
    internal ImmutableArray<ConnectableComponent> GetConnectableComponents()
    {
        List<ConnectableComponent> components = new();
        foreach (var connectableComponent in _port.ConnectableComponents)
        {
            components.Add(connectableComponent);
        }

        return ImmutableCollectionsMarshal.AsImmutableArray(components.ToArray());
    }
    
    internal Option<int> GetMaxConnectableComponentsCount()
    {
        return _port.GetMaxCount();
    }

    /// <summary>
    /// Programs, functions and function blocks all go into the same port, so any cap applies to
    /// their total.
    /// </summary>
    public void AddProgram(ProgramComponent component)
    {
        _port.ConnectComponent(component);
    }
    
    public void AddFunction(FunctionComponent component)
    {
        _port.ConnectComponent(component);
    }
    
    public void AddFunctionBlock(FunctionBlockComponent component)
    {
        _port.ConnectComponent(component);
    }

    public override PouComponentSnapshot CreateSnapshot()
    {
        return new(UniqueId, Name, _port.CreateSnapshot(), _connectableComponentsVisualConnectorId);
    }

    /// <summary>
    /// The event names the requested id even when no child matched.
    /// </summary>
    public IEnumerable<AgentModel.DomainEvent> RemoveComponentBy(Guid componentUId)
    {
        _port.DisconnectComponent(component => component.UniqueId == componentUId);
        return [new PouComponentRemoved(componentUId)];
    }

    public IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate)
    {
        // Depth-first: each matching child is added, then the matches inside any composite child
        // follow it; the POU itself is never tested.
        return _port.GetConnectedComponents().Aggregate(Enumerable.Empty<NewProjectComponent>(), 
            (acc, current) => Prelude.Some(current)
                .Where(predicate)
                .Match(found => acc.Concat([found]), () => acc)
                .Concat(current is ICompositeProjectComponent composite
                    ? composite.FindComponentsBy(predicate)
                    :Enumerable.Empty<NewProjectComponent>()));
    }

    public IEnumerable<NewProjectComponent> GetComponents()
    {
        return _port.GetConnectedComponents();
    }
    
    /// <summary>
    /// Gives no record for the container itself. Each buildable child gets this POU's id and the
    /// stored connector id, which Program, Function and FunctionBlock need to avoid
    /// InvalidOperationException.
    /// </summary>
    internal FList<BuildedProjectComponent> Build()
    {
        return _port.GetConnectedBuildableComponents()
            .SelectMany(component => component.Build(UniqueId, _connectableComponentsVisualConnectorId))
            .ToFList();
    }
}
