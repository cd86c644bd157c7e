/*
 * Models a task that links to programs through a port and raises domain events when its links,
 * instance name or file names change. Link operations change the port and return
 * ProgramLinkedToTask or ProgramUnLinkedFromTask events for the caller to publish. Capacity is
 * read from the port through GetMaxConnectableComponents and CanLinkPrograms. Callers use these
 * before LinkPrograms, because connecting past the port's limit throws.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Project;

internal sealed class TaskComponent(
    Guid uniqueId,
    ProgramLinkPort port,
    ComponentEditorInfo content,
    string instanceName,
    string targetComponentId,
    ComponentFileNames fileNames
) : NewProjectComponent(uniqueId, instanceName), IEditableComponent, IEditableInstanceName, ISavableComponent, IBuildableComponent
{
    public ComponentEditorInfo Content { get; } = content;
    internal string TargetComponentId { get; } = targetComponentId;
    public ComponentFileNames FileNames { get; set; } = fileNames;
    private readonly ProgramLinkPort _port = port;

    internal IEnumerable<ProgramLink> GetLinkedPrograms()
    {
        return _port.GetConnectedComponents();
    }

    internal FList<DomainEvent> LinkPrograms(FList<ProgramLink> programLinks)
    {
        // Connects the links in list order and returns one event per link, since every Choose
        // callback yields Some. With three links, the port grows by three and three events come
        // back.
        return programLinks.Choose(link =>
        {
            _port.ConnectComponent(link);

            return Prelude.Some((DomainEvent)new ProgramLinkedToTask(link, UniqueId, InstanceName));
        });
    }

    internal FList<DomainEvent> UnlinkProgram(ProgramLink programLink)
    {
        // Disconnects the connected link that compares equal by ==, then returns a list holding a
        // single unlink event.
        return Prelude.Some()
                      .Tap(_ => _port.DisconnectComponent(link => link == programLink))
                      .Map(_ =>
                      {
                          return FList<DomainEvent>.Empty.AddFirst(new ProgramUnLinkedFromTask(programLink, UniqueId, InstanceName));
                      })
                      .Unwrap();
    }

    /// <summary>
    /// Reorders by replacing the link. The first link with oldOrder whose program name matches,
    /// ignoring case, is disconnected, and a copy carrying newOrder is appended. That link moves to
    /// the end of the port's list, and no other link is renumbered. If no link matches,
    /// InvalidOperationException is thrown.
    /// </summary>
    internal void UpdateProgramLinkOrder(string programName, int oldOrder, int newOrder)
    {
        IEnumerable<ProgramLink> connectedComponents = _port.GetConnectedComponents();
        Option<ProgramLink> linkToBeUpdated = connectedComponents.FirstOrDefault(link => link.Order == oldOrder && string.Equals(programName, link.ProgramInstanceName, StringComparison.InvariantCultureIgnoreCase)).AsOption();

        linkToBeUpdated.Match(
            linkToBeUpdated => 
            {
                _port.DisconnectComponent(link => link == linkToBeUpdated);
                _port.ConnectComponent(linkToBeUpdated.WithNewOrder(newOrder));
            },
            () => 
            {
                throw new InvalidOperationException();
            }
        );
    }

    public override TaskComponentSnapshot CreateSnapshot()
    {
        return new TaskComponentSnapshot(
            UniqueId,
            InstanceName,
            Content,
            _port.CreateSnapshot(),
            TargetComponentId,
            FileNames
        );
    }

    public FList<DomainEvent> ChangeInstanceName(string name)
    {
        // The comparison is case-sensitive under the current culture, so renaming Task to task
        // still changes the name and raises an event. An identical name yields no events.
        if (string.Equals(InstanceName, name, StringComparison.CurrentCulture))
        {
            return FList<DomainEvent>.Empty;
        }

        InstanceName = name;

        DomainEvent domainEvent = new ComponentInstanceNameChanged(UniqueId, InstanceName);

        return FList.CreateRange([domainEvent]);
    }

    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        // Throws InvalidOperationException when no connector id is given; otherwise the task
        // builds into exactly one component.
        return visualConnectorId.ThrowIfNone<InvalidOperationException>()
                                .Map(connectorId => FList<BuildedProjectComponent>.Empty.AddFirst(new BuildedProjectComponent(UniqueId, Content.PluginUrn, TargetComponentId, Prelude.None, connectorId)))
                                .Unwrap();
    }

    public FList<DomainEvent> ChangeFileNames(ComponentFileNames fileNames)
    {
        if (FileNames == fileNames)
        {
            return FList<DomainEvent>.Empty;
        }

        FileNames = fileNames;

        // The snapshot is taken after FileNames is assigned, so the event carries the new names.
        DomainEvent domainEvent = new ComponentRenamed(CreateSnapshot());

        return FList.CreateRange([domainEvent]);
    }

    internal MaxCount GetMaxConnectableComponents()
    {
        return _port.GetMaxCount();
    }

    internal Result<Unit> CanLinkPrograms(int count)
    {
        return _port.CanAddComponent(count, string.Empty);
    }
}
