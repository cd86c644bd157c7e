/*
 * Notification that programs were linked to a task, with the program names and execution orders as
 * two arrays. Arguments are validated on construction, and each failure throws ArgumentException
 * naming the parameter.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public sealed class ProgramsLinkedToTask : Message<CompletionHeader>
{
    public Guid TaskComponentUId { get; }
    
    public ImmutableArray<string> ProgramNames { get; }
    
    public ImmutableArray<int> ProgramsExecutionOrder { get; }
    
    public ProgramsLinkedToTask(
        CompletionHeader header, 
        Guid taskComponentUId, 
        ImmutableArray<int> programsExecutionOrder,
        ImmutableArray<string> programNames) : 
        base(header)
    {
        if (taskComponentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(taskComponentUId));
        }
        
        // Both arrays need at least one element; orders must be zero or more and names non-blank.
        if (programsExecutionOrder.Length < 1 || programsExecutionOrder.Any(int.IsNegative))
        {
            throw new ArgumentException(null, nameof(programsExecutionOrder));
        }

        // The two lengths are never compared, so three names with two orders still pass.
        if (programNames.Length < 1 || programNames.Any(string.IsNullOrWhiteSpace))
        {
            throw new ArgumentException(null, nameof(programNames));
        }
        
        TaskComponentUId = taskComponentUId;
        ProgramNames = programNames;
        ProgramsExecutionOrder = programsExecutionOrder;
    }
}
