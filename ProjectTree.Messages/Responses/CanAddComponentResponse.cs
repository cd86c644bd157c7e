// ProjectTree message contract: the positive answer to CanAddComponentQuery / CanLinkProgramsToTaskQuery.
using MessageBus;

namespace ProjectTree.Messages.Responses;

public sealed class CanAddComponentResponse : Message
{
}
