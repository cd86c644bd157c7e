/*
 * Stand-in for the maker's AgentModel library (not available): the building blocks of the domain
 * model — entities compared by identity, value objects compared by value, aggregates that execute
 * commands and record the events those commands raise.
 */
using System.Collections.Immutable;

namespace AgentModel;

/// <summary>Something that happened to an aggregate.</summary>
public abstract class DomainEvent
{
}

/// <summary>A change asked of an aggregate; <see cref="AggregateRoot{TId}.Execute"/> runs it.</summary>
public abstract class AggregateCommand
{
}

/// <summary>Two value objects are equal when their equality attributes are, in order.</summary>
public abstract class ValueObject<T> : IEquatable<T> where T : ValueObject<T>
{
    protected abstract IEnumerable<object> GetEqualityAttributes();

    public bool Equals(T? other) =>
        other is not null
        && other.GetType() == GetType()
        && GetEqualityAttributes().SequenceEqual(other.GetEqualityAttributes());

    public override bool Equals(object? obj) => obj is T other && Equals(other);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var attribute in GetEqualityAttributes())
            hash.Add(attribute);
        return hash.ToHashCode();
    }

    public static bool operator ==(ValueObject<T>? left, ValueObject<T>? right) =>
        left is null ? right is null : left.Equals(right);

    public static bool operator !=(ValueObject<T>? left, ValueObject<T>? right) => !(left == right);
}

/// <summary>Two entities are equal when they are of one type and have the same identity.</summary>
public abstract class Entity<TId>
{
    public abstract TId UniqueId { get; }

    public override bool Equals(object? obj) =>
        obj is Entity<TId> other
        && other.GetType() == GetType()
        && EqualityComparer<TId>.Default.Equals(UniqueId, other.UniqueId);

    public override int GetHashCode() => UniqueId is null ? 0 : EqualityComparer<TId>.Default.GetHashCode(UniqueId);
}

/// <summary>
/// An entity that takes commands: <see cref="Execute"/> runs the handler registered for the
/// command's type, which changes the aggregate and records events. Whoever stores the aggregate
/// takes the recorded events (<see cref="TakeRecordedEvents"/>) and hands them on, e.g. through
/// <see cref="DomainEventHandler.SendAllRecordedEvents{TId}"/>.
/// </summary>
public abstract class AggregateRoot<TId> : Entity<TId>
{
    private readonly HandlerTable<Action<AggregateCommand>> _handlers = new();
    private readonly object _eventsGate = new();
    private ImmutableList<DomainEvent> _recordedEvents = ImmutableList<DomainEvent>.Empty;

    protected void RegisterHandler<TCommand>(Action<TCommand> handler) where TCommand : AggregateCommand =>
        _handlers.Register(typeof(TCommand), command => handler((TCommand)command));

    /// <summary>Runs the command; what its handler throws (an invalid change) reaches the caller.</summary>
    public void Execute(AggregateCommand command)
    {
        ArgumentNullException.ThrowIfNull(command);
        var handler = _handlers.Find(command.GetType())
                      ?? throw new InvalidOperationException($"{GetType().Name} has no handler for {command.GetType().Name}.");
        handler(command);
    }

    public void RecordEvent(DomainEvent domainEvent)
    {
        ArgumentNullException.ThrowIfNull(domainEvent);
        lock (_eventsGate)
            _recordedEvents = _recordedEvents.Add(domainEvent);
    }

    /// <summary>The events recorded so far, in the order they were recorded; the aggregate forgets them.</summary>
    public ImmutableList<DomainEvent> TakeRecordedEvents()
    {
        lock (_eventsGate)
        {
            var events = _recordedEvents;
            _recordedEvents = ImmutableList<DomainEvent>.Empty;
            return events;
        }
    }
}
