// ProjectTree message contract: the negative answer to CanAddComponentQuery / CanLinkProgramsToTaskQuery, with the reason.
using MessageBus;

namespace ProjectTree.Messages.Responses;

public sealed class CanNotAddComponentResponse : Message
{
    public CanNotAddComponentResponse(string message)
    {
        Message = message;
    }

    public string Message { get; }
}
