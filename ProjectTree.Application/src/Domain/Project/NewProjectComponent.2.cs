/*
 * Base for project-tree entities: a Guid identity, a name only subclasses may change, and an
 * abstract snapshot every subclass must produce.
 */
namespace ProjectTree.Application.Domain.Project;

public abstract class NewProjectComponent : AgentModel.Entity<Guid>, IComponent<NewProjectComponentSnapshot>
{
    public override Guid UniqueId { get; }
    protected internal string Name { get; protected set; }

    protected NewProjectComponent(Guid uniqueId, string name)
    {
        UniqueId = uniqueId;
        Name = name;
    }
    
    public abstract NewProjectComponentSnapshot CreateSnapshot();
}
