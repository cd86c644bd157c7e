/*
 * Models a Modbus slave device that sits under a Modbus master and keeps editor content, target id
 * and file names. It can be renamed, snapshotted and built into a record that points at its parent
 * rather than at a visual connector.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

internal sealed class ModbusSlaveDeviceComponent : NewProjectComponent, ISavableComponent, IEditableComponent, 
    IEditableInstanceName, IComponent<ModbusSlaveDeviceComponentSnapshot>, IBuildableComponent
{
    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    public string TargetComponentId { get; }
    
    internal ModbusSlaveDeviceComponent(Guid uniqueId, ComponentEditorInfo content, string name,
        string targetComponentId, ComponentFileNames fileNames) 
        : base(uniqueId, name)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    public override ModbusSlaveDeviceComponentSnapshot CreateSnapshot()
    {
        return new(UniqueId, Name, Content, this.FileNames, TargetComponentId);
    }

    public bool ChangeInstanceName(string name)
    {
        if (string.Equals(Name, name, StringComparison.CurrentCulture))
        {
            return false;
        }

        Name = name;
        return true;
    }

    /// <summary>
    /// The empty list is wrapped in Some only to map over it. The result is always one record whose
    /// parent is parentComponentUId and whose connector is None, and it never throws for a missing
    /// connector.
    /// </summary>
    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        return Prelude.Some(FList<BuildedProjectComponent>.Empty)
            .Map(list => list
                .AddFirst(new BuildedProjectComponent(UniqueId, Content.PluginUrn, TargetComponentId,
                parentComponentUId, Prelude.None)))
            .Unwrap();
    }
}
