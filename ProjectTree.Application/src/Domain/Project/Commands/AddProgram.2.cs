/*
 * Command holding only a program component, with no device id; a null component is accepted.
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
