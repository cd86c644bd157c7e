// ProjectTree message contract: a device-target component that may be attached under a project component.
namespace ProjectTree.Messages;

public sealed class ConnectableComponent
{
    public ConnectableComponent(string targetComponentId, string name, string displayName, int? maxCount,
        string targetConnectionGroup)
    {
        TargetComponentId = targetComponentId;
        Name = name;
        DisplayName = displayName;
        MaxCount = maxCount;
        TargetConnectionGroup = targetConnectionGroup;
    }

    public string TargetComponentId { get; }
    public string Name { get; }
    public string DisplayName { get; }
    public int? MaxCount { get; }
    public string TargetConnectionGroup { get; }
}
