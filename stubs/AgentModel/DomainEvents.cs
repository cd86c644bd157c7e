/*
 * Stand-in for the maker's AgentModel library (not available): handing domain events to their
 * handlers. A DomainEventHandler is an immutable chain of typed handlers that travels with a
 * command to the repository. Transactional handlers are part of the operation: they run in the
 * repository's turn, in chain order, awaited, and one that throws fails the operation. The other
 * handlers run once the transactional ones are through, one at a time on the IDomainHandlers agent
 * they were registered with; what they throw goes to that agent's error agent.
 */
using System.Collections.Immutable;
using AgentModel.Contract;

namespace AgentModel;

public interface IDomainEventHandler<in TEvent> where TEvent : DomainEvent
{
    Task Handle(TEvent domainEvent);
}

/// <summary>Starts handler chains and runs their non-transactional handlers.</summary>
public interface IDomainHandlers
{
    DomainEventHandler RegisterHandler<TEvent>(Func<TEvent, Task> handler) where TEvent : DomainEvent;

    DomainEventHandler RegisterTransactionalHandler<TEvent>(Func<TEvent, Task> handler) where TEvent : DomainEvent;

    DomainEventHandler RegisterTransactionalHandler<TEvent>(Action<TEvent> handler) where TEvent : DomainEvent;

    /// <summary>Runs <paramref name="work"/> in the agent's turn, after what was queued before.</summary>
    internal void Post(Func<Task> work);
}

public sealed class DomainEventHandler
{
    private readonly ImmutableList<Entry> _entries;

    private DomainEventHandler(ImmutableList<Entry> entries)
    {
        _entries = entries;
    }

    internal static DomainEventHandler Start(Entry entry) => new(ImmutableList.Create(entry));

    public DomainEventHandler AddHandler<TEvent>(Func<TEvent, Task> handler, IDomainHandlers domainHandlers)
        where TEvent : DomainEvent =>
        new(_entries.Add(Entry.Create(handler, domainHandlers)));

    /// <summary>A transactional handler runs in the caller's turn, so <paramref name="domainHandlers"/> is not needed to run it.</summary>
    public DomainEventHandler AddTransactionalHandler<TEvent>(Func<TEvent, Task> handler, IDomainHandlers domainHandlers)
        where TEvent : DomainEvent =>
        AddTransactionalHandler(handler);

    public DomainEventHandler AddTransactionalHandler<TEvent>(Action<TEvent> handler, IDomainHandlers domainHandlers)
        where TEvent : DomainEvent =>
        AddTransactionalHandler(handler);

    public DomainEventHandler AddTransactionalHandler<TEvent>(Func<TEvent, Task> handler)
        where TEvent : DomainEvent =>
        new(_entries.Add(Entry.Create(handler, null)));

    public DomainEventHandler AddTransactionalHandler<TEvent>(Action<TEvent> handler)
        where TEvent : DomainEvent =>
        new(_entries.Add(Entry.Create(handler, null)));

    /// <summary>Hands one event through the chain (see <see cref="Handle(IEnumerable{DomainEvent})"/>).</summary>
    public Task Handle(DomainEvent domainEvent) => Handle(ImmutableList.Create(domainEvent));

    /// <summary>
    /// Runs every transactional handler whose type an event is of, event by event and in chain
    /// order; the task fails with the first handler that throws, and then no other handler runs.
    /// After that the matching non-transactional handlers are queued on their agents.
    /// </summary>
    public async Task Handle(IEnumerable<DomainEvent> domainEvents)
    {
        var events = domainEvents.ToImmutableList();
        foreach (var domainEvent in events)
        {
            foreach (var entry in _entries)
            {
                if (entry.Agent is null && entry.EventType.IsInstanceOfType(domainEvent))
                    await entry.Invoke(domainEvent).ConfigureAwait(false);
            }
        }

        foreach (var domainEvent in events)
        {
            foreach (var entry in _entries)
            {
                if (entry.Agent is { } agent && entry.EventType.IsInstanceOfType(domainEvent))
                    agent.Post(() => entry.Invoke(domainEvent));
            }
        }
    }

    /// <summary>Takes the aggregate's recorded events and hands them through the chain.</summary>
    public Task SendAllRecordedEvents<TId>(AggregateRoot<TId> aggregate) => Handle(aggregate.TakeRecordedEvents());

    /// <param name="Agent">The agent a non-transactional handler runs on; null for a transactional one.</param>
    internal sealed record Entry(Type EventType, Func<DomainEvent, Task> Invoke, IDomainHandlers? Agent)
    {
        public static Entry Create<TEvent>(Func<TEvent, Task> handler, IDomainHandlers? agent) where TEvent : DomainEvent =>
            new(typeof(TEvent), domainEvent => handler((TEvent)domainEvent), agent);

        public static Entry Create<TEvent>(Action<TEvent> handler, IDomainHandlers? agent) where TEvent : DomainEvent =>
            new(typeof(TEvent), domainEvent =>
            {
                handler((TEvent)domainEvent);
                return Task.CompletedTask;
            }, agent);
    }
}

/// <summary>The agent behind <see cref="IDomainHandlers"/>: non-transactional handlers run here, one at a time.</summary>
internal sealed class DomainHandlers : IDomainHandlers
{
    private readonly Mailbox _mailbox;

    public DomainHandlers(IAgent<Exception> errorHandler)
    {
        ArgumentNullException.ThrowIfNull(errorHandler);
        _mailbox = new Mailbox(errorHandler.Send);
    }

    public DomainEventHandler RegisterHandler<TEvent>(Func<TEvent, Task> handler) where TEvent : DomainEvent =>
        DomainEventHandler.Start(DomainEventHandler.Entry.Create(handler, this));

    public DomainEventHandler RegisterTransactionalHandler<TEvent>(Func<TEvent, Task> handler) where TEvent : DomainEvent =>
        DomainEventHandler.Start(DomainEventHandler.Entry.Create(handler, null));

    public DomainEventHandler RegisterTransactionalHandler<TEvent>(Action<TEvent> handler) where TEvent : DomainEvent =>
        DomainEventHandler.Start(DomainEventHandler.Entry.Create(handler, null));

    void IDomainHandlers.Post(Func<Task> work) => _mailbox.Post(work);
}
