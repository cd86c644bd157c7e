/*
 * Stand-in for the maker's MessageBus library (not available): a module's end point on the bus. It
 * hands each command or event to the handler registered for the message's type; the most specific
 * registered type wins, so a handler for the base Command type takes the commands no other handler
 * takes.
 */
using AgentModel;

namespace MessageBus;

public interface IMessageEndPoint
{
    Task Handle(Message message);

    /// <summary>Whether the end point has a handler for the event; the broker sends it only then.</summary>
    bool CanHandle(Event @event);

    /// <summary>Where the broker reports what the end point's handling of a message threw.</summary>
    Task UnhandledError(Exception exception);
}

public abstract class MessageEndPoint : IMessageEndPoint
{
    private readonly HandlerTable<Func<Message, Task>> _handlers = new();

    protected void RegisterCommandHandler<TCommand>(Func<TCommand, Task> handler) where TCommand : Command =>
        _handlers.Register(typeof(TCommand), message => handler((TCommand)message));

    protected void RegisterEventHandler<TEvent>(Func<TEvent, Task> handler) where TEvent : Event =>
        _handlers.Register(typeof(TEvent), message => handler((TEvent)message));

    /// <summary>The task fails when no handler takes the message or the handler fails.</summary>
    public Task Handle(Message message)
    {
        ArgumentNullException.ThrowIfNull(message);
        var handler = _handlers.Find(message.GetType());
        if (handler is null)
            return Task.FromException(new InvalidOperationException(
                $"{GetType().Name} has no handler for {message.GetType().FullName}."));

        try
        {
            return handler(message);
        }
        catch (Exception exception)
        {
            return Task.FromException(exception);
        }
    }

    public bool CanHandle(Event @event) => @event is not null && _handlers.Find(@event.GetType()) is not null;

    public abstract Task UnhandledError(Exception exception);
}
