/*
 * Notification that a program's execution order within a task changed from OldOrder to NewOrder.
 * The constructor throws ArgumentException for an empty task UId, a blank program name or a
 * negative order, checked in that sequence.
 */
using System;
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public sealed class ProgramLinkOrderChanged : Message<CompletionHeader>
{
    public Guid TaskComponentUId { get; }
    
    public string ProgramName { get; }
 
    public int OldOrder { get; }
    
    public int NewOrder { get; }
    
    public ProgramLinkOrderChanged(
        CompletionHeader header, 
        Guid taskComponentUId, 
        string programName,
        int oldOrder,
        int newOrder) : 
        base(header)
    {
        if (taskComponentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(taskComponentUId));
        }

        if (string.IsNullOrWhiteSpace(programName))
        {
            throw new ArgumentException(null, nameof(programName));
        }

        // Zero passes, so order values start at 0; OldOrder equal to NewOrder is not rejected
        // either.
        if (int.IsNegative(oldOrder))
        {
            throw new ArgumentException(null, nameof(oldOrder));
        }

        if (int.IsNegative(newOrder))
        {
            throw new ArgumentException(null, nameof(newOrder));
        }
        
        TaskComponentUId = taskComponentUId;
        ProgramName = programName;
        OldOrder = oldOrder;
        NewOrder = newOrder;
    }
}
