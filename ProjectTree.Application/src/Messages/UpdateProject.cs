/*
 * Internal command carrying an async update function that takes an optional Project, success and
 * failure callbacks, and an optional domain event handler.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using System;

using System.Threading.Tasks;

namespace ProjectTree.Application.Messages;

internal sealed class UpdateProject : Command<Unit>
{
    internal UpdateProject(Func<Option<Project>, Task> update, Func<Unit, Task> onSuccess, Func<Task> onFailure, DomainEventHandler handler = null) : base(onSuccess, onFailure)
    {
        Update = update;
        Handler = handler;
    }

    internal Func<Option<Project>, Task> Update { get; }
    /// <summary>
    /// The new modifier hides a base member named Handler, so code that reads through the Command
    /// base type sees that member and not this Option.
    /// </summary>
    new internal Option<DomainEventHandler> Handler { get; }
}
