/*
 * Carries a new instance name for the component identified by ComponentUId. The name is stored
 * unchecked, so null or empty values pass.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal class ChangeComponentInstanceName : AggregateCommand
{
    public Guid ComponentUId { get; }

    public string NewName { get; }

    public ChangeComponentInstanceName(Guid componentUId, string newName)
    {
        ComponentUId = componentUId;
        NewName = newName;
    }
}
