/*
 * Immutable description of a component that can be attached to a communications port, copied from
 * a device-target Component's id, name and display name; all three take part in equality.
 */
using System.Collections.Generic;
using AgentModel;
using ProjectTree.Application.Domain.DeviceTarget;

namespace ProjectTree.Application.Domain.Project;

public sealed class ConnectableComponent : ValueObject<ConnectableComponent>
{
    internal string TargetComponentId { get; }
    internal string Name { get; }
    internal string DisplayName { get; }
    
    internal static ConnectableComponent From(Component component)
    {
        return new ConnectableComponent(component.Id, component.Name, component.DisplayName);
    }
    
    private ConnectableComponent(string targetComponentId, string name, string displayName)
    {
        TargetComponentId = targetComponentId;
        Name = name;
        DisplayName = displayName;
    }
    
    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return TargetComponentId;
        yield return Name;
        yield return DisplayName;
    }
}
