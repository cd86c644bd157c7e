/*
 * Notification that one program was unlinked from a task, giving the program's name and the
 * execution order it held.
 */
using System;
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public sealed class ProgramUnlinkedFromTask : Message<CompletionHeader>
{
    public Guid TaskComponentUId { get; }
    
    public string ProgramName { get; }
    
    public int ProgramExecutionOrder { get; }
    
    public ProgramUnlinkedFromTask(
        CompletionHeader header, 
        Guid taskComponentUId, 
        int programExecutionOrder,
        string programName) : 
        base(header)
    {
        // Checks run task UId, then order, then name, so when several arguments are bad the
        // exception names the UId first; an order of 0 is allowed.
        if (taskComponentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(taskComponentUId));
        }

        if (int.IsNegative(programExecutionOrder))
        {
            throw new ArgumentException(null, nameof(programExecutionOrder));
        }

        if (string.IsNullOrWhiteSpace(programName))
        {
            throw new ArgumentException(null, nameof(programName));
        }
        
        TaskComponentUId = taskComponentUId;
        ProgramName = programName;
        ProgramExecutionOrder = programExecutionOrder;
    }
}
