/*
 * Stand-in for the maker's AgentModel library (not available): the host's cancellation agent, the
 * dispatchers and Agents, which starts the library's own agents.
 *
 * The confirming dispatcher runs each piece of work with a CompletionHeader and counts it as
 * unfinished until the header is completed (or the work's own task fails, since then nothing will
 * complete it). Work carries the UIds of the components it concerns; work with no keys concerns
 * everything. A piece of work starts only when no earlier piece, running or waiting, shares a key
 * with it, so work on one component runs in the order it was handed in and never on top of
 * unfinished work on that component, while work on other components goes ahead.
 *
 * The confirmation timeout (7000 ms in CompositionRoot) does not release anything: a step may wait
 * on a user-facing reply for longer, and running later work on top of it would break the order.
 * When a piece of work is still unconfirmed after the timeout, the dispatcher writes a log entry
 * naming it and its keys, and goes on holding back the work that waits on it.
 */
using System.Collections.Immutable;
using AgentModel.Contract;
using AgentModel.Messages;

namespace AgentModel.Implementations;

/// <summary>The host's agent that lets the user cancel a long request (a build, a write to the device).</summary>
public interface ICancellationAgent
{
    Task StartWatching();

    Task StopWatching();
}

public interface IMessageDispatcherWithConfirmation
{
    /// <summary>Runs <paramref name="work"/> with a new header, after all earlier work; the task completes once it is queued.</summary>
    Task Forward(Func<CompletionHeader, Task> work);

    /// <summary>Runs <paramref name="work"/> with a new header, after the earlier work that shares a key.</summary>
    Task Forward(Func<CompletionHeader, Task> work, ImmutableArray<Guid> keys);

    /// <summary>Runs <paramref name="work"/> (a query) after all earlier work; it is finished when its task is.</summary>
    Task Forward(Func<Task> work);

    /// <summary>Delivers the message to the handler registered for its type, as a piece of work finished by its header.</summary>
    Task Send(Message<CompletionHeader> message);

    void RegisterHandler<TMessage>(Func<TMessage, Task> handler) where TMessage : Message<CompletionHeader>;

    /// <param name="keySelector">The UIds a message concerns.</param>
    void RegisterHandler<TMessage>(Func<TMessage, Task> handler, Func<TMessage, ImmutableArray<Guid>> keySelector)
        where TMessage : Message<CompletionHeader>;
}

/// <summary>A dispatcher that runs every piece of work after the one before it has been confirmed.</summary>
public interface ISequentiallyMessageDispatcher
{
}

public static class Agents
{
    public static IDomainHandlers StartDomainHandlers(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) =>
        new DomainHandlers(errorHandler);

    public static ISequentiallyMessageDispatcher StartSequentiallyMessageDispatcher(IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent) =>
        new MessageDispatcher(errorHandler, logAgent, System.Threading.Timeout.Infinite);

    /// <param name="confirmationTimeout">Milliseconds after which unconfirmed work is logged (see the file's header).</param>
    public static IMessageDispatcherWithConfirmation StartMessageDispatcherWithConfirmation(IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent, int confirmationTimeout) =>
        new MessageDispatcher(errorHandler, logAgent, confirmationTimeout);
}

internal sealed class MessageDispatcher : IMessageDispatcherWithConfirmation, ISequentiallyMessageDispatcher
{
    private sealed record Registration(Func<object, Task> Handler, Func<object, ImmutableArray<Guid>>? KeySelector);

    /// <param name="keys">Null: the work concerns everything.</param>
    private sealed class Work(string description, ImmutableArray<Guid>? keys, Func<Task> run, Func<Task, Task> confirmation)
    {
        public string Description { get; } = description;
        public ImmutableArray<Guid>? Keys { get; } = keys is { IsDefault: false } ? keys : null;
        public Func<Task> Run { get; } = run;
        /// <summary>Completes when the work is confirmed, given the task the work returned.</summary>
        public Func<Task, Task> Confirmation { get; } = confirmation;
        public bool Started { get; set; }

        public bool Overlaps(Work other) =>
            Keys is not { } mine || other.Keys is not { } theirs || mine.Intersect(theirs).Any();
    }

    private readonly HandlerTable<Registration> _handlers = new();
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage>? _logAgent;
    private readonly int _confirmationTimeout;
    private readonly object _gate = new();
    private readonly List<Work> _unfinished = new();

    public MessageDispatcher(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent, int confirmationTimeout)
    {
        _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
        _logAgent = logAgent;
        _confirmationTimeout = confirmationTimeout;
    }

    public Task Forward(Func<CompletionHeader, Task> work) => ForwardWithHeader(work, null);

    public Task Forward(Func<CompletionHeader, Task> work, ImmutableArray<Guid> keys) => ForwardWithHeader(work, keys);

    public Task Forward(Func<Task> work)
    {
        ArgumentNullException.ThrowIfNull(work);
        return Enqueue(new Work("A query", null, work, ran => ran));
    }

    public Task Send(Message<CompletionHeader> message)
    {
        ArgumentNullException.ThrowIfNull(message);
        var registration = _handlers.Find(message.GetType());
        if (registration is null)
            return Task.FromException(new InvalidOperationException(
                $"The dispatcher has no handler for {message.GetType().FullName}."));

        ImmutableArray<Guid>? keys;
        try
        {
            keys = registration.KeySelector?.Invoke(message);
        }
        catch (Exception exception)
        {
            return Task.FromException(exception);
        }

        return Enqueue(new Work(message.GetType().Name, keys, () => registration.Handler(message), _ => message.Header.Completion));
    }

    public void RegisterHandler<TMessage>(Func<TMessage, Task> handler) where TMessage : Message<CompletionHeader> =>
        _handlers.Register(typeof(TMessage), new Registration(message => handler((TMessage)message), null));

    public void RegisterHandler<TMessage>(Func<TMessage, Task> handler, Func<TMessage, ImmutableArray<Guid>> keySelector)
        where TMessage : Message<CompletionHeader> =>
        _handlers.Register(typeof(TMessage),
            new Registration(message => handler((TMessage)message), message => keySelector((TMessage)message)));

    private Task ForwardWithHeader(Func<CompletionHeader, Task> work, ImmutableArray<Guid>? keys)
    {
        ArgumentNullException.ThrowIfNull(work);
        var header = new CompletionHeader();
        return Enqueue(new Work("Forwarded work", keys, () => work(header), _ => header.Completion));
    }

    private Task Enqueue(Work work)
    {
        lock (_gate)
            _unfinished.Add(work);
        StartWhatMayRun();
        return Task.CompletedTask;
    }

    private void StartWhatMayRun()
    {
        var ready = new List<Work>();
        lock (_gate)
        {
            for (var i = 0; i < _unfinished.Count; i++)
            {
                var candidate = _unfinished[i];
                if (candidate.Started)
                    continue;

                var blocked = false;
                for (var j = 0; j < i && !blocked; j++)
                    blocked = _unfinished[j].Overlaps(candidate);
                if (blocked)
                    continue;

                candidate.Started = true;
                ready.Add(candidate);
            }
        }

        foreach (var work in ready)
            _ = Task.Run(() => RunAsync(work));
    }

    private async Task RunAsync(Work work)
    {
        Task ran;
        try
        {
            ran = work.Run();
        }
        catch (Exception exception)
        {
            ran = Task.FromException(exception);
        }

        // Finished when confirmed, or when the work's own task fails: then nothing will confirm it.
        var finished = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _ = work.Confirmation(ran).ContinueWith(_ => finished.TrySetResult(), TaskScheduler.Default);
        _ = ran.ContinueWith(_ => finished.TrySetResult(), CancellationToken.None,
            TaskContinuationOptions.NotOnRanToCompletion, TaskScheduler.Default);

        if (_confirmationTimeout != System.Threading.Timeout.Infinite)
        {
            using var stopWaiting = new CancellationTokenSource();
            var first = await Task.WhenAny(finished.Task, Task.Delay(_confirmationTimeout, stopWaiting.Token)).ConfigureAwait(false);
            stopWaiting.Cancel();
            if (first != finished.Task && _logAgent is not null)
                await _logAgent.Send(new LogMessage(
                    $"{work.Description} on {(work.Keys is { } keys ? string.Join(", ", keys) : "every component")} is not confirmed " +
                    $"after {_confirmationTimeout} ms; the work on the same components waits for it")).ConfigureAwait(false);
        }

        await finished.Task.ConfigureAwait(false);
        if (ran.Exception?.InnerException is { } failure)
            await _errorHandler.Send(failure).ConfigureAwait(false);

        lock (_gate)
            _unfinished.Remove(work);
        StartWhatMayRun();
    }
}
