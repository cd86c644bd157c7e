/*
 * Declares a registry of correlation Guids that can be added, removed or replaced as a whole.
 */
using System;
using System.Collections.Generic;

namespace ProjectTree.Application.ApplicationLayer
{
    public interface ICorrelationIdRegistry
    {
        void TryAdd(Guid correlationId);
        void Remove(Guid correlationId);
        void Reinitialize(IEnumerable<Guid> correlationIds);
    }
}
