/*
 * Stand-in for the maker's MessageBus library (not available): the host's bus. The host registers
 * every module's end point, naming the namespaces of the commands the module takes (an end point
 * cannot tell that itself). A command goes to the one end point whose registered namespace is the
 * longest one that holds it (a namespace holds the commands in it and in the namespaces below it);
 * an event goes to every end point whose CanHandle says yes.
 *
 * Delivery is asynchronous and in order per end point: Send puts the message in the end point's
 * inbox and returns, and the end point handles its messages one at a time. So a handler that sends
 * further messages (even to its own module) never waits on itself. What an end point's handling
 * throws goes to that end point's UnhandledError.
 */
using System.Collections.Immutable;
using AgentModel;

namespace MessageBus;

public class MessageBroker : IMessageBus
{
    private readonly object _gate = new();
    private ImmutableList<Subscriber> _subscribers = ImmutableList<Subscriber>.Empty;

    /// <param name="commandNamespaces">
    /// The namespaces of the commands the end point takes, e.g. "PluginsBridge.Messages.Commands";
    /// none for an end point that only listens to events.
    /// </param>
    public void Register(IMessageEndPoint endPoint, params string[] commandNamespaces)
    {
        ArgumentNullException.ThrowIfNull(endPoint);
        var subscriber = new Subscriber(endPoint, [.. commandNamespaces]);
        lock (_gate)
        {
            if (_subscribers.Any(s => s.EndPoint == endPoint))
                throw new InvalidOperationException($"{endPoint.GetType().Name} is already registered.");
            var taken = _subscribers.SelectMany(s => s.CommandNamespaces).Intersect(subscriber.CommandNamespaces).ToList();
            if (taken.Count != 0)
                throw new InvalidOperationException($"Another end point already takes the commands of {string.Join(", ", taken)}.");
            _subscribers = _subscribers.Add(subscriber);
        }
    }

    /// <summary>
    /// Queues the message for its end points. The task fails at once for a command no end point
    /// takes; an event no end point handles goes nowhere.
    /// </summary>
    public Task Send(Message message)
    {
        ArgumentNullException.ThrowIfNull(message);
        var subscribers = Volatile.Read(ref _subscribers);
        switch (message)
        {
            case Command command:
                var owner = subscribers
                    .SelectMany(s => s.CommandNamespaces.Where(ns => Holds(ns, command)).Select(ns => (s, ns.Length)))
                    .OrderByDescending(match => match.Length)
                    .Select(match => match.s)
                    .FirstOrDefault();
                if (owner is null)
                    return Task.FromException(new InvalidOperationException(
                        $"No end point takes the command {command.GetType().FullName}."));
                owner.Deliver(command);
                break;
            case Event @event:
                foreach (var subscriber in subscribers.Where(s => s.EndPoint.CanHandle(@event)))
                    subscriber.Deliver(@event);
                break;
            default:
                return Task.FromException(new ArgumentException(
                    $"{message.GetType().FullName} is neither a command nor an event.", nameof(message)));
        }

        return Task.CompletedTask;
    }

    private static bool Holds(string commandNamespace, Command command)
    {
        var ns = command.GetType().Namespace ?? string.Empty;
        return ns == commandNamespace || ns.StartsWith(commandNamespace + ".", StringComparison.Ordinal);
    }

    private sealed class Subscriber
    {
        private readonly Mailbox _inbox;

        public Subscriber(IMessageEndPoint endPoint, ImmutableArray<string> commandNamespaces)
        {
            EndPoint = endPoint;
            CommandNamespaces = commandNamespaces;
            _inbox = new Mailbox(endPoint.UnhandledError);
        }

        public IMessageEndPoint EndPoint { get; }

        public ImmutableArray<string> CommandNamespaces { get; }

        public void Deliver(Message message) => _inbox.Post(() => EndPoint.Handle(message));
    }
}
