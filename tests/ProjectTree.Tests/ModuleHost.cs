/*
 * The host's part for the tests: the MessageBroker and the host's services (the stand-ins in
 * stubs/Host), the module's CompositionRoot created with them and registered on the broker for
 * the ProjectTree.Messages commands, and an end point that records every event published on the
 * broker.
 */
using System.Collections.Concurrent;
using Host;
using MessageBus;

namespace ProjectTree.Tests;

internal sealed class ModuleHost
{
    public ModuleHost()
    {
        Errors = new ErrorAgent();
        Log = new LogAgent();
        Root = new CompositionRoot(Broker, Errors, Log, new CancellationAgent(), new ReturnAddress(Errors.Send),
            new LanguageServerProxyAgent(Log));
        Broker.Register(Root, "ProjectTree.Messages");
        Broker.Register(Events);
    }

    public MessageBroker Broker { get; } = new();

    public ErrorAgent Errors { get; }

    public LogAgent Log { get; }

    public CompositionRoot Root { get; }

    public EventRecorder Events { get; } = new();
}

/// <summary>Takes every event on the broker and keeps it, in the order it came.</summary>
internal sealed class EventRecorder : MessageEndPoint
{
    private readonly ConcurrentQueue<Event> _events = new();
    private readonly object _gate = new();
    private TaskCompletionSource _arrived = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public EventRecorder()
    {
        RegisterEventHandler<Event>(Record);
    }

    public IReadOnlyList<Event> Received => _events.ToArray();

    /// <summary>The first recorded event of type <typeparamref name="T"/>; fails after the timeout.</summary>
    public async Task<T> WaitFor<T>(TimeSpan timeout) where T : Event
    {
        using var cancellation = new CancellationTokenSource(timeout);
        while (true)
        {
            Task arrived;
            lock (_gate)
                arrived = _arrived.Task;
            if (_events.OfType<T>().FirstOrDefault() is { } found)
                return found;
            await arrived.WaitAsync(cancellation.Token);
        }
    }

    public override Task UnhandledError(Exception exception) => Task.FromException(exception);

    private Task Record(Event @event)
    {
        _events.Enqueue(@event);
        lock (_gate)
        {
            _arrived.SetResult();
            _arrived = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        return Task.CompletedTask;
    }
}
