/*
 * Carries new file names for the component identified by ComponentUId. Neither value is validated
 * here.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal class ChangeComponentFileNames : AggregateCommand
{
    public Guid ComponentUId { get; }

    public ComponentFileNames FileNames { get; }

    public ChangeComponentFileNames(Guid componentUId, ComponentFileNames fileNames)
    {
        ComponentUId = componentUId;
        FileNames = fileNames;
    }
}
