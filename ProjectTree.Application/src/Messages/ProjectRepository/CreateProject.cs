/*
 * Command to store a new Project aggregate. The failure callback passed to the base does nothing
 * and returns a completed task.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using System.Threading.Tasks;

namespace ProjectTree.Application.Messages.ProjectRepository;

internal sealed class CreateProject : Command<Unit>
{
    internal CreateProject(Project project, System.Func<Unit, Task> onSuccess, DomainEventHandler handler = null)
        : base(onSuccess, () => Task.CompletedTask)
    {
        Project = project;
        Handler = handler;
    }

    public Project Project { get; }
    /// <summary>
    /// Hides the base Handler member, so only access through this type reaches the handler given
    /// here.
    /// </summary>
    public new DomainEventHandler Handler { get; }
}
