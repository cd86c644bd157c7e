/*
 * Keeps a concurrent set of correlation ids as ConcurrentDictionary keys whose byte values go
 * unused; callers add, remove and test ids, and can replace the whole set at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using ProjectTree.Application.ApplicationLayer;

namespace ProjectTree.Infrastructure.Adapters;

internal class CorrelationIdRegistry : ICorrelationIdRegistry, ICorrelationIdExistence
{
    public void TryAdd(Guid correlationId) => _ids.TryAdd(correlationId, 0);
    
    public void Remove(Guid correlationId) => _ids.TryRemove(correlationId, out _);

    public void Reinitialize(IEnumerable<Guid> correlationIds)
    {
        var newDict = new ConcurrentDictionary<Guid, byte>();

        foreach (var correlationId in correlationIds)
        {
            newDict.TryAdd(correlationId, 0);
        }
        
        // The new dictionary is filled first and swapped in one step, so Exists sees the old set
        // or the finished new one, not a half-filled one.
        Interlocked.Exchange(ref _ids, newDict);
    }

    public bool Exists(Guid correlationId) => _ids.ContainsKey(correlationId);
    
    private ConcurrentDictionary<Guid, byte> _ids = new();
}
