/*
 * Converts a domain PouAdded event into a bus-level PouAddedEvent. Each connectable component is
 * translated with Translator.To. The optional MaxCount becomes a nullable int, with none mapping
 * to null.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages;
using ProjectTree.Messages.Events;
using IMessageBus = MessageBus.IMessageBus;

namespace ProjectTree.Application.ApplicationLayer;

using static FunctionalProgramming.Prelude;

internal class PouAddedEventHandler : IDomainEventHandler<PouAdded>
{
    private readonly IMessageBus _messageBus;

    public PouAddedEventHandler(IMessageBus messageBus) => _messageBus = messageBus;

    /// <summary>
    /// An event with zero connectable components throws InvalidOperationException instead of
    /// publishing. AsImmutableArray wraps the freshly built array without copying it.
    /// </summary>
    public Task Handle(PouAdded ev) => Some(ev.ConnectableComponents)
        .Where(connectable => connectable.Any())
        .Match(
            connectable =>
                _messageBus.Send(new PouAddedEvent(ev.ComponentUId, ev.DeviceUId, ev.InstanceName,
                    ImmutableCollectionsMarshal.AsImmutableArray(connectable.Select(Translator.To).ToArray()),
                    ev.MaxCount.Match(i => i, () => null as int?))),
            () => throw new InvalidOperationException());
}
