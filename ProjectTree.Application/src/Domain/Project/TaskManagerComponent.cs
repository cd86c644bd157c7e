/*
 * Owns task components through a single project component port and is the entry point for changing
 * them. Task-level operations find the task by unique id with FindComponentsBy, delegate to it and
 * pass its domain events back to the caller. The connectable components fixed at construction
 * drive CanAddComponent, which checks the target id and connection group before asking the port
 * about capacity. Build turns each buildable task into built components under this manager's id
 * and visual connector.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using UniformResourceName;
using AgentModel;
using ProjectTree.Application.Domain.Exceptions;

namespace ProjectTree.Application.Domain.Project;

internal sealed class TaskManagerComponent(
    Guid uniqueId,
    ProjectComponentPort tasksPort,
    string instanceName,
    string? connectableComponentsVisualConnectorId,
    FList<ConnectableComponent> connectableComponents
) : NewProjectComponent(uniqueId, instanceName), IEditableComponent, ISavableComponent, ICompositeProjectComponent
{
    /// <summary>
    /// Fixed editor plugin identifier; Content pairs it with an empty string for every manager.
    /// </summary>
    internal static readonly Urn PluginUrn = Urn.FromNss("task_manager_editor.plugin");

    public ComponentEditorInfo Content { get; } = new ComponentEditorInfo(PluginUrn, string.Empty);

    public ComponentFileNames FileNames { get; set; } = ComponentFileNames.Empty();
    private readonly ProjectComponentPort _port = tasksPort;
    private readonly string? _connectableComponentsVisualConnectorId = connectableComponentsVisualConnectorId;
    private readonly FList<ConnectableComponent> _connectableComponents = connectableComponents;

    public override TaskManagerComponentSnapshot CreateSnapshot()
    {
        return new TaskManagerComponentSnapshot(
            UniqueId,
            Content,
            InstanceName,
            _port.CreateSnapshot(),
            FileNames,
            _connectableComponentsVisualConnectorId,
            _connectableComponents
        );
    }

    internal void AddTask(TaskComponent component)
    {
        _port.ConnectComponent(component);
    }

    internal FList<DomainEvent> LinkProgramsToTask(Guid taskComponentUId, FList<ProgramLink> programLinks)
    {
        // Throws InvalidOperationException when no task has the id; SingleOrDefault itself throws
        // when several match.
        return FindComponentsBy(task => task.UniqueId == taskComponentUId)
                .OfType<TaskComponent>()
                .SingleOrDefault()
                .AsOption()
                .ThrowIfNone<InvalidOperationException>()
                .Map(task => task.LinkPrograms(programLinks))
                .Unwrap();
    }

    internal FList<DomainEvent> UnlinkProgramFromTask(Guid taskComponentUId, ProgramLink programLink)
    {
        return FindComponentsBy(task => task.UniqueId == taskComponentUId)
                .OfType<TaskComponent>()
                .SingleOrDefault()
                .AsOption()
                .ThrowIfNone<InvalidOperationException>()
                .Map(task => task.UnlinkProgram(programLink))
                .Unwrap();
    }

    internal void UpdateProgramLinkOrder(Guid taskComponentUId, string programName, int oldOrder, int newOrder)
    {
        FindComponentsBy(task => task.UniqueId == taskComponentUId).OfType<TaskComponent>()
                                                                   .SingleOrDefault()
                                                                   .AsOption()
                                                                   .Unwrap()
                                                                   .UpdateProgramLinkOrder(programName, oldOrder, newOrder);
    }

    internal FList<ConnectableComponent> FindConnectableComponents()
    {
        return _connectableComponents;
    }

    /// <summary>
    /// Only components connected directly to the port are searched. The removal event is built
    /// after the disconnect, so with a VarPort an unknown id throws and no event is returned.
    /// </summary>
    public IEnumerable<DomainEvent> RemoveComponentBy(Guid componentUId)
    {
        _port.DisconnectComponent(component => component.UniqueId == componentUId);

        return [new TaskComponentRemoved(componentUId)];
    }

    /// <summary>
    /// Walks the tree depth-first. Each direct component is added when it matches, followed by any
    /// matches found inside it when it is itself composite. For example, with connected A and B,
    /// where B is composite and holds C, a predicate accepting all yields A, B, C.
    /// </summary>
    public IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate)
    {
        return _port.GetConnectedComponents()
                    .Aggregate(Enumerable.Empty<NewProjectComponent>(), (acc, current) =>
                    {
                        var found = Prelude.Some(current).Where(predicate);
                        var components = found.Match(
                            found => acc.Concat([found]),
                            () => acc
                        );

                        IEnumerable<NewProjectComponent> inside = current is ICompositeProjectComponent composite ?
                            composite.FindComponentsBy(predicate) :
                            Enumerable.Empty<NewProjectComponent>();

                        return components.Concat(inside);
                    });
    }

    public IEnumerable<NewProjectComponent> GetComponents()
    {
        return _port.GetConnectedComponents();
    }

    /// <summary>
    /// Runs three checks in order. Exactly one connectable entry must have this target id by
    /// ordinal comparison, its target connection group must equal the port's group, and the port
    /// must accept one more component. The first two failures throw InvalidOperationException; only
    /// the capacity check returns a failed Result.
    /// </summary>
    public Result<Unit> CanAddComponent(string targetComponentId)
    {
        return _connectableComponents.SingleOrDefault(component => string.Equals(component.TargetComponentId, targetComponentId, StringComparison.Ordinal))
                                   .AsOption()
                                   .ThrowIfNone<InvalidOperationException>()
                                   .Where(connectableComponent => string.Equals(_port.GetConnectionsGroup(), connectableComponent.TargetConnectionGroup, StringComparison.Ordinal))
                                   .ThrowIfNone<InvalidOperationException>()
                                   .Map(connectableComponent => _port.CanAddComponent(1, connectableComponent.DisplayName))
                                   .Unwrap();
    }

    #region ALL THIS IS HERE BECAUSE WE HAVE ANEMIC ENTITIES TO CREATE DOMAIN EVENTS

    /// <summary>
    /// Looks only at tasks connected directly to this manager, not nested ones.
    /// </summary>
    internal IEnumerable<ProgramLink> FindProgramLinksByTaskUId(Guid taskUId)
    {
        return _port.GetConnectedComponents()
                    .OfType<TaskComponent>()
                    .SingleOrDefault(task => task.UniqueId == taskUId)
                    .AsOption()
                    .Map(taskComponent => taskComponent.GetLinkedPrograms())
                    .Unwrap();
    }

    #endregion

    /// <summary>
    /// The names are stored, but no event is raised, so callers receive an empty list in both
    /// cases.
    /// </summary>
    public FList<DomainEvent> ChangeFileNames(ComponentFileNames fileNames)
    {
        if (FileNames == fileNames)
        {
            return FList<DomainEvent>.Empty;
        }

        FileNames = fileNames;

        return FList<DomainEvent>.Empty;
    }

    /// <summary>
    /// Every buildable task gets this manager's id as its parent and the shared visual connector
    /// id; a task throws when that id is absent.
    /// </summary>
    internal FList<BuildedProjectComponent> Build()
    {
        return _port.GetConnectedBuildableComponents()
                    .SelectMany(component => component.Build(UniqueId, _connectableComponentsVisualConnectorId))
                    .ToFList();
    }

    /// <summary>
    /// Matching is ordinal and ignores case, so Main and MAIN count as the same program.
    /// </summary>
    internal bool HasLinksForProgramInstanceName(string programInstanceName)
    {
        return _port.GetConnectedComponents()
                    .OfType<TaskComponent>()
                    .SelectMany(task => task.GetLinkedPrograms())
                    .Any(link => string.Equals(link.ProgramInstanceName, programInstanceName, StringComparison.OrdinalIgnoreCase));
    }
}
