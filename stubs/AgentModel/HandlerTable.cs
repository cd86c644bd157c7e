/*
 * Stand-in for the maker's AgentModel library (not available): the table that finds the handler for
 * a message. The handler registered for the message's own type wins, then the one for the nearest
 * base class, then one for an interface the message implements (the first registered).
 */
namespace AgentModel;

internal sealed class HandlerTable<THandler> where THandler : class
{
    private readonly object _gate = new();
    private readonly Dictionary<Type, THandler> _handlers = new();
    private readonly List<Type> _interfaces = new();

    public void Register(Type messageType, THandler handler)
    {
        lock (_gate)
        {
            if (!_handlers.TryAdd(messageType, handler))
                throw new InvalidOperationException($"A handler for {messageType.FullName} is already registered.");
            if (messageType.IsInterface)
                _interfaces.Add(messageType);
        }
    }

    public THandler? Find(Type messageType)
    {
        lock (_gate)
        {
            for (var type = messageType; type is not null; type = type.BaseType)
            {
                if (_handlers.TryGetValue(type, out var handler))
                    return handler;
            }

            foreach (var candidate in _interfaces)
            {
                if (candidate.IsAssignableFrom(messageType))
                    return _handlers[candidate];
            }

            return null;
        }
    }
}
