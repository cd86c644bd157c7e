/*
 * Composite project component holding task components in one ProjectComponentPort. Its editor
 * content points at the task manager plugin urn, and its file names start empty. Task-level
 * operations find the task by id with a recursive search over the port and its composite children,
 * then delegate to that TaskComponent. Build hands this manager's id and its stored visual
 * connector id to each buildable child and flattens their results into one list.
 */
using AgentModel;
using FunctionalProgramming;
using System;
using System.Collections.Generic;
using System.Linq;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Project;

internal sealed class TaskManagerComponent : NewProjectComponent, IEditableComponent, ISavableComponent, ICompositeProjectComponent
{
    internal static readonly Urn PluginUrn = Urn.FromNss("task_manager_editor.plugin");
    private readonly ProjectComponentPort _port;
    private readonly string _connectableComponentsVisualConnectorId;

    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    
    internal TaskManagerComponent(Guid uniqueId, ProjectComponentPort tasksPort, string name, string connectableComponentsVisualConnectorId)
        : base(uniqueId, name)
    {
        Content = new ComponentEditorInfo(PluginUrn, string.Empty);
        FileNames = ComponentFileNames.Empty();
        _port = tasksPort;
        _connectableComponentsVisualConnectorId = connectableComponentsVisualConnectorId;
    }

    public override TaskManagerComponentSnapshot CreateSnapshot()
    {
        return new TaskManagerComponentSnapshot(UniqueId, Content, Name, _port.CreateSnapshot(), FileNames, _connectableComponentsVisualConnectorId);
    }

    internal void AddTask(TaskComponent component)
    {
        _port.ConnectComponent(component);
    }

    internal void LinkProgramsToTask(Guid taskComponentUId, FList<ProgramLink> programLinks)
    {
        // SingleOrDefault throws when two tasks share the id, and when none match, the null
        // becomes None and GetOrElse throws. A matching component that is not a TaskComponent is
        // filtered out and so counts as missing.
        FindComponentsBy(task => task.UniqueId == taskComponentUId)
            .OfType<TaskComponent>()
            .SingleOrDefault()
            .AsOption()
            .GetOrElse(() => throw new InvalidOperationException())
            .LinkPrograms(programLinks);
    }

    internal void UnlinkProgramFromTask(Guid taskComponentUId, ProgramLink programLink)
    {
        FindComponentsBy(task => task.UniqueId == taskComponentUId)
            .OfType<TaskComponent>()
            .SingleOrDefault()
            .AsOption()
            .GetOrElse(() => throw new InvalidOperationException())
            .UnlinkProgram(programLink);
    }

    internal void UpdateProgramLinkOrder(Guid taskComponentUId, string programName, int oldOrder, int newOrder)
    {
        FindComponentsBy(task => task.UniqueId == taskComponentUId)
            .OfType<TaskComponent>()
            .SingleOrDefault()
            .AsOption()
            .GetOrElse(() => throw new InvalidOperationException())
            .UpdateProgramLinkOrder(programName, oldOrder, newOrder);
    }

    internal FList<ConnectableComponent> FindConnectableComponents()
    {
        return _port.ConnectableComponents;
    }

    internal Option<int> GetMaxConnectableComponentsCount() => _port.GetMaxCount();

    /// <summary>
    /// Only direct children of the port are disconnected, even though FindComponentsBy also
    /// searches nested ones. The removal event is returned whenever the port's disconnect does not
    /// throw.
    /// </summary>
    public IEnumerable<DomainEvent> RemoveComponentBy(Guid componentUId)
    {
        _port.DisconnectComponent(component => component.UniqueId == componentUId);
        return new[] { new Events.TaskComponentRemoved(componentUId) };
    }
    /// <summary>
    /// Folds over the direct children. Each child is appended when it matches, and if it is
    /// composite, its own matches follow, which gives a depth-first pre-order list. For example,
    /// children A and B, with A holding A1, yield A, A1, B when all of them match.
    /// </summary>
    public IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate)
    {
        return _port.GetConnectedComponents()
            .Aggregate(Enumerable.Empty<NewProjectComponent>(),
                (acc, current) => Prelude.Some(current)
                    .Where(predicate)
                    .Match(found => acc.Concat(new[] { found }), () => acc)
                    .Concat(!(current is ICompositeProjectComponent compositeProjectComponent) ?
                        Array.Empty<NewProjectComponent>() :
                        compositeProjectComponent.FindComponentsBy(predicate)));
    }

    public IEnumerable<NewProjectComponent> GetComponents() => _port.GetConnectedComponents();

    internal FList<BuildedProjectComponent> Build()
    {
        return _port.GetConnectedBuildableComponents()
            .SelectMany(component => component.Build(UniqueId, _connectableComponentsVisualConnectorId)).ToFList();
    }
}
