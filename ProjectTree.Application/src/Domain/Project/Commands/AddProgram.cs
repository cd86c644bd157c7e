/*
 * Carries a program component to add. No parent UId is given and nothing is checked.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddProgram : AggregateCommand
{
    internal ProgramComponent AddingComponent { get; }

    internal AddProgram(ProgramComponent addingComponent)
    {
        AddingComponent = addingComponent;
    }
}
