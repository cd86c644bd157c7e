/*
 * Task node of the project tree that keeps its program links in a ProgramLinkPort, alongside
 * editor content, a target component id and file names. Links are added, removed and reordered
 * only through that port. Reordering disconnects the old link and connects a copy carrying the new
 * order. Build emits a single built component bound to a visual connector id and requires that id
 * to be present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentModel;
using FunctionalProgramming;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Project;

internal sealed class TaskComponent : NewProjectComponent, IEditableComponent, IEditableInstanceName, ISavableComponent, IBuildableComponent
{
    private readonly ProgramLinkPort _port;
    public ComponentEditorInfo Content { get; }
    internal string TargetComponentId { get; }
    public ComponentFileNames FileNames { get; set ; }

    internal TaskComponent(Guid uniqueId, ProgramLinkPort port, ComponentEditorInfo content, string name, string targetComponentId, ComponentFileNames fileNames) 
        : base(uniqueId, name)
    {
        _port = port;
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    internal IEnumerable<ProgramLink> GetLinkedPrograms()
    {
        return _port.GetConnectedComponents();
    }

    internal void LinkPrograms(FList<ProgramLink> programLinks)
    {
        programLinks.ForEach(link=>_port.ConnectComponent(link));
    }
    internal void UnlinkProgram(ProgramLink programLink)
    {
        _port.DisconnectComponent(link=> link == programLink);
    }

    /// <summary>
    /// The link must match both the old order and the program name, ignoring case, so a link named
    /// "Main" at order 2 is found with "main" and 2. No match throws InvalidOperationException. The
    /// old link is removed before its reordered copy is added, so the port never holds both at
    /// once.
    /// </summary>
    internal void UpdateProgramLinkOrder(string programName, int oldOrder, int newOrder)
    {
        _port.GetConnectedComponents()
            .FirstOrDefault(link => link.Order == oldOrder &&
            string.Equals(programName, link.ProgramName, StringComparison.InvariantCultureIgnoreCase)).AsOption()
                .Match(
                    linkToBeUpdated =>
                    {
                        _port.DisconnectComponent(l => l == linkToBeUpdated);
                        _port.ConnectComponent(linkToBeUpdated.WithNewOrder(newOrder));
                    },
                    () => throw new InvalidOperationException());
    }

    public override TaskComponentSnapshot CreateSnapshot()
    {
        return new TaskComponentSnapshot(UniqueId, Name, Content, _port.CreateSnapshot(), TargetComponentId, FileNames);
    }

    /// <summary>
    /// Returns true only when the new name differs under current-culture comparison; otherwise Name
    /// is left unchanged and false is returned.
    /// </summary>
    public bool ChangeInstanceName(string name)
    {
        if (string.Equals(Name, name, StringComparison.CurrentCulture))
            return false;
        Name = name;
        return true;
    }

    /// <summary>
    /// Throws InvalidOperationException when visualConnectorId is None. Otherwise it yields a
    /// one-item list whose parent id is None and whose connector is the given id.
    /// </summary>
    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        return visualConnectorId.IfNone(() => throw new InvalidOperationException()).Map(connectorId => FList<BuildedProjectComponent>.Empty.AddFirst(new BuildedProjectComponent(
            UniqueId, Content.PluginUrn, TargetComponentId, Prelude.None, connectorId))).Unwrap();
    }

    internal Option<int> GetMaxConnectableComponentsCount() => _port.GetMaxCount();
}
