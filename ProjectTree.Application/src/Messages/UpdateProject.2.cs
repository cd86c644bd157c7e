/*
 * Hands the project repository an async callback that receives the project as an Option, plus an
 * optional domain event handler.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Messages;

internal sealed class UpdateProject(Func<Option<Project>, Task> update, DomainEventHandler? handler = null)
{
    /// <summary>
    /// The Option lets the callback receive the case where there is no project.
    /// </summary>
    internal Func<Option<Project>, Task> Update { get; } = update;
    internal DomainEventHandler? Handler { get; } = handler;
}
