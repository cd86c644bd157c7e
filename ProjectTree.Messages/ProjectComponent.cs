// ProjectTree message contract: the base of every project-tree component the module reports to the host.
namespace ProjectTree.Messages;

public abstract class ProjectComponent
{
    protected ProjectComponent(Guid uniqueId)
    {
        UniqueId = uniqueId;
    }

    public Guid UniqueId { get; }
}
