/*
 * Optional upper limit on how many components a port may hold, compared as a value by that option
 * alone.
 */
using System.Collections.Generic;
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

public sealed class MaxCount : ValueObject<MaxCount>
{
    internal Option<int> Count { get; }

    public MaxCount(Option<int> count) => Count = count;

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Count;
    }
}
