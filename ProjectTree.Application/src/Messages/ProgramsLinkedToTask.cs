/*
 * Event form of a task's complete program links: a non-empty task id plus arrays of execution
 * orders and instance names. Both arrays are validated in the constructor before any property is
 * assigned.
 */
using AgentModel.Messages;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace ProjectTree.Application.Messages;

/// <summary>
/// Publish This Message After loading the project so that the program list is updated with the one from the project
/// </summary>
public sealed class ProgramsLinkedToTask : Message<CompletionHeader>
{
    public ProgramsLinkedToTask(CompletionHeader header, Guid taskComponentUId, ImmutableArray<int> programsExecutionOrder, ImmutableArray<string> programInstanceNames) : base(header)
    {
        if (taskComponentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(taskComponentUId));
        }

        // At least one order is required and none may be negative, so [0, 1] passes while [] or
        // [2, -1] throws for programsExecutionOrder.
        if (programsExecutionOrder.Length < 1 || programsExecutionOrder.Any(int.IsNegative))
        {
            throw new ArgumentException(null, nameof(programsExecutionOrder));
        }

        // Names are checked on their own: there must be at least one and each must be non-blank,
        // so ["Main", " "] throws for programInstanceNames.
        if (programInstanceNames.Length < 1 || programInstanceNames.Any(string.IsNullOrWhiteSpace))
        {
            throw new ArgumentException(null, nameof(programInstanceNames));
        }

        TaskComponentUId = taskComponentUId;
        ProgramInstanceNames = programInstanceNames;
        ProgramsExecutionOrder = programsExecutionOrder;
    }

    public Guid TaskComponentUId { get; }
    public ImmutableArray<string> ProgramInstanceNames { get; }
    public ImmutableArray<int> ProgramsExecutionOrder { get; }
}
