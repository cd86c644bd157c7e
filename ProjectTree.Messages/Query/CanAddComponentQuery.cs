// ProjectTree message contract: the query that asks whether a component of the given kind can be added under a parent component; answered with CanAddComponentResponse or CanNotAddComponentResponse.
using MessageBus;
using MessageBus.MessageHeaders;

namespace ProjectTree.Messages.Query;

public sealed class CanAddComponentQuery : Command
{
    public CanAddComponentQuery(ReturnAddressHeader<Message> header, Guid parentComponentUId, string targetComponentId)
    {
        Header = header;
        ParentComponentUId = parentComponentUId;
        TargetComponentId = targetComponentId;
    }

    public ReturnAddressHeader<Message> Header { get; }
    public Guid ParentComponentUId { get; }
    public string TargetComponentId { get; }
}
