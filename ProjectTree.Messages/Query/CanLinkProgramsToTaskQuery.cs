// ProjectTree message contract: the query that asks whether the given number of programs can be linked to a cyclic task; answered with CanAddComponentResponse or CanNotAddComponentResponse.
using MessageBus;
using MessageBus.MessageHeaders;

namespace ProjectTree.Messages.Query;

public sealed class CanLinkProgramsToTaskQuery : Command
{
    public CanLinkProgramsToTaskQuery(ReturnAddressHeader<Message> header, Guid taskComponentUId, int programCount)
    {
        Header = header;
        TaskComponentUId = taskComponentUId;
        ProgramCount = programCount;
    }

    public ReturnAddressHeader<Message> Header { get; }
    public Guid TaskComponentUId { get; }
    public int ProgramCount { get; }
}
