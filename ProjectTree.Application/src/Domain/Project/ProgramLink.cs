/*
 * Immutable reference from a program instance name to an order position. It is its own component
 * and snapshot, and equality uses the order and the name.
 */
using System.Collections.Generic;
using AgentModel;

namespace ProjectTree.Application.Domain.Project;

internal sealed class ProgramLink : ValueObject<ProgramLink>, IComponent<ProgramLink>, IComponentSnapshot<ProgramLink>
{
    internal string ProgramInstanceName { get; }
    internal int Order { get; }

    public ProgramLink(string programInstanceName, int order)
    {
        ProgramInstanceName = programInstanceName;
        Order = order;
    }

    /// <summary>
    /// Returns a new link and leaves this one unchanged, as reordering a value object requires.
    /// </summary>
    public ProgramLink WithNewOrder(int newOrder) => new ProgramLink(ProgramInstanceName, newOrder);

    public ProgramLink CreateSnapshot() => this;

    protected override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return Order;
        yield return ProgramInstanceName;
    }

    public ProgramLink CreateComponent() => this;
}
