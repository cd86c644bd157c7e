/*
 * Request carrying a task component UId plus program names and execution orders as two separate
 * arrays. Unlike ProgramsLinkedToTask it validates nothing, so empty arrays or arrays of different
 * lengths are accepted.
 */
using System.Collections.Immutable;
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public class LinkProgramsToTask : Message<CompletionHeader>
{
    public System.Guid TaskComponentUId { get; }
    
    public ImmutableArray<int> ProgramExecutionOrder { get; }
    
    public ImmutableArray<string> ProgramNames { get; }
    
    public LinkProgramsToTask(CompletionHeader header, System.Guid taskComponentUId, ImmutableArray<int> programExecutionOrder, ImmutableArray<string> programNames) : base(header)
    {
        TaskComponentUId = taskComponentUId;
        ProgramNames = programNames;
        ProgramExecutionOrder = programExecutionOrder;
    }
}
