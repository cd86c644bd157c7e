/*
 * Asks to link programs to a task component, with one array of program names and one of
 * execution-order numbers. Unlike ProgramsLinkedToTask, it validates nothing.
 */
using AgentModel.Messages;
using System;
using System.Collections.Immutable;

namespace ProjectTree.Application.Messages;

public class LinkProgramsToTask : Message<CompletionHeader>
{
    public LinkProgramsToTask(CompletionHeader header, Guid taskComponentUId, ImmutableArray<int> programExecutionOrder, ImmutableArray<string> programNames) : base(header)
    {
        TaskComponentUId = taskComponentUId;
        ProgramNames = programNames;
        ProgramExecutionOrder = programExecutionOrder;
    }

    public Guid TaskComponentUId { get; }
    public ImmutableArray<int> ProgramExecutionOrder { get; }
    public ImmutableArray<string> ProgramNames { get; }
}
