/*
 * Leaf project component for a TCP server interface that carries editor content, file names and a
 * private target component id. It can be renamed, snapshotted and built, and building yields one
 * entry tied to the given parent id.
 */
using System;
using AgentModel;
using FunctionalProgramming;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Project;

internal sealed class TcpServerInterface : NewProjectComponent, IEditableInstanceName, ISavableComponent, IEditableComponent, IComponent<TcpServerInterfaceSnapshot>, IBuildableComponent
{
    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    private string TargetComponentId { get; }

    internal TcpServerInterface(Guid uniqueId, ComponentEditorInfo content, string name, string targetComponentId, ComponentFileNames fileNames) : base(uniqueId, name)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }
    public override TcpServerInterfaceSnapshot CreateSnapshot()
    {
        return new TcpServerInterfaceSnapshot(UniqueId, Name, Content, FileNames, TargetComponentId);
    }

    /// <summary>
    /// Returns true only when the name differs under current-culture comparison, in which case Name
    /// is replaced.
    /// </summary>
    public bool ChangeInstanceName(string name)
    {
        if (string.Equals(Name, name, StringComparison.CurrentCulture))
            return false;
        Name = name;
        return true;
    }
    /// <summary>
    /// The visualConnectorId argument is not used: the single built entry always has None as its
    /// connector and records the parent id instead.
    /// </summary>
    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        return Prelude.Some(FList<BuildedProjectComponent>.Empty).Map(list => list.AddFirst(new BuildedProjectComponent(UniqueId,
            Content.PluginUrn, TargetComponentId, parentComponentUId, Prelude.None))).Unwrap();
    }
}
