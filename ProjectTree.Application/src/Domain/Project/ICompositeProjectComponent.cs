/*
 * Declares a component that holds, searches and removes child components.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

public interface ICompositeProjectComponent
{
    IEnumerable<AgentModel.DomainEvent> RemoveComponentBy(Guid componentUId);
    IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate);
    IEnumerable<NewProjectComponent> GetComponents();

    /// <summary>
    /// Checked before adding; returns a failure if the target kind is not allowed.
    /// </summary>
    internal Result<Unit> CanAddComponent(string targetComponentId);
}
