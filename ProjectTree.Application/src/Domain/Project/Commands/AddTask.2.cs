/*
 * Command holding only a task component; there is no device id and no null check.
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
