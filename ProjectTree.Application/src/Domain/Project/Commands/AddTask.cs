/*
 * Carries a task component to add, with no parent UId and no checks.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddTask : AggregateCommand
{
    internal TaskComponent AddingComponent { get; }

    internal AddTask(TaskComponent addingComponent)
    {
        AddingComponent = addingComponent;
    }
}
