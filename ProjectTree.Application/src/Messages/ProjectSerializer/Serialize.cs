/*
 * A command that holds a ProjectSnapshot, in its Project property, for serialization.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain;

namespace ProjectTree.Application.Messages.ProjectSerializer;

internal sealed class Serialize : Command<Unit>
{
    internal Serialize(ProjectSnapshot project, Func<Unit, Task> onProjectSaved, Func<Task> onFailed = null) : base(onProjectSaved, onFailed ?? (() => Task.CompletedTask))
    {
        Project = project;
    }

    internal ProjectSnapshot Project { get; }
}
