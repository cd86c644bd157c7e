/*
 * Immutable value naming a program and its order. It acts as its own component and snapshot, so
 * both conversions return this same instance.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project;

internal sealed class ProgramLink : ValueObject<ProgramLink>, IComponent<ProgramLink>, IComponentSnapshot<ProgramLink>
{
    internal string ProgramName { get; }
    internal int Order { get; }

    public ProgramLink(string programName, int order)
    {
        ProgramName = programName;
        Order = order;
    }
    
    /// <summary>
    /// Returns a copy with the same name, leaving the original unchanged.
    /// </summary>
    public ProgramLink WithNewOrder(int newOrder)
    {
        return new ProgramLink(ProgramName, newOrder);
    }

    public ProgramLink CreateSnapshot()
    {
        return this;
    }

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        // Two links are equal only when both order and program name match.
        yield return Order;
        yield return ProgramName;
    }

    public ProgramLink CreateComponent()
    {
        return this;
    }
}
