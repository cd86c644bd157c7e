// ProjectTree message contract: one controller modification of a device target.
namespace ProjectTree.Messages;

public sealed class Modification
{
    public Modification(string id, string displayName)
    {
        Id = id;
        DisplayName = displayName;
    }

    public string Id { get; }
    public string DisplayName { get; }
}
