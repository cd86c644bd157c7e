/*
 * Declares a boolean check of whether a given correlation Guid exists.
 */
using System;

namespace ProjectTree.Infrastructure.Adapters
{
    internal interface ICorrelationIdExistence
    {
        bool Exists(Guid correlationId);
    }
}
