/*
 * Domain event that has no members, so it carries neither a name nor a component id.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;

    internal class ComponentRenamed : DomainEvent
    {
    }
}
