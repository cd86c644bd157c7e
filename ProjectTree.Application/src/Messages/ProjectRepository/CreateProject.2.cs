/*
 * Asks the project repository to store a new project, with an optional domain event handler that
 * defaults to null.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Messages.ProjectRepository;

internal sealed class CreateProject(Project project, DomainEventHandler? handler = null)
{
    public Project Project { get; } = project;
    public DomainEventHandler? Handler { get; } = handler;
}
