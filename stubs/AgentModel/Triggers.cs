/*
 * Stand-in for the maker's AgentModel library (not available): triggers join several pieces of
 * work that end on other threads (child sagas, replies). A trigger fires once: its completion when
 * the signals it waits for have come, or its error continuation on the first SignalError. Signals
 * after that are ignored. All members are thread-safe.
 */
namespace AgentModel;

/// <summary>
/// How long a trigger waits for its signals. The project only waits without limit
/// (<see cref="AsInfinite"/>), so a trigger takes its error path only on SignalError.
/// </summary>
public sealed class Timeout
{
    private static readonly Timeout Infinite = new();

    private Timeout()
    {
    }

    public static Timeout AsInfinite() => Infinite;
}

/// <summary>A trigger that fires on its first <see cref="Signal"/>.</summary>
public class Trigger
{
    private readonly Func<Task> _onCompleted;
    private readonly Func<Task>? _onError;
    private int _fired;

    private protected Trigger(Func<Task> onCompleted, Func<Task>? onError)
    {
        _onCompleted = onCompleted ?? throw new ArgumentNullException(nameof(onCompleted));
        _onError = onError;
    }

    /// <summary>Fires <paramref name="onCompleted"/> after <paramref name="count"/> signals.</summary>
    public static CompletionTrigger CreateByCount(int count, Func<Task> onCompleted) => new(count, onCompleted, null);

    /// <summary>
    /// Fires <paramref name="onCompleted"/> after <paramref name="count"/> signals, or
    /// <paramref name="onError"/> on the first SignalError.
    /// </summary>
    public static CompletionTrigger CreateByCount(int count, Func<Task> onCompleted, Func<Task> onError) =>
        new(count, onCompleted, onError ?? throw new ArgumentNullException(nameof(onError)));

    /// <summary>Fires <paramref name="onCompleted"/> on the first signal, or <paramref name="onError"/> on an error.</summary>
    public static Trigger Create(Func<Task> onCompleted, Func<Task> onError, Timeout timeout) =>
        new(onCompleted, onError ?? throw new ArgumentNullException(nameof(onError)));

    /// <summary>
    /// Fires <paramref name="onCompleted"/> once every flag of <paramref name="all"/> has been
    /// signalled, or <paramref name="onError"/> on an error.
    /// </summary>
    public static Trigger<TState> Create<TState>(TState all, Func<Task> onCompleted, Func<Task> onError, Timeout timeout)
        where TState : struct, Enum =>
        new(all, onCompleted, onError);

    public virtual Task Signal() => Fire();

    /// <summary>
    /// Takes the error path. A count trigger created without an error continuation then never
    /// fires: the join has failed and has no one to tell.
    /// </summary>
    public Task SignalError() =>
        Interlocked.Exchange(ref _fired, 1) == 0 && _onError is not null ? _onError() : Task.CompletedTask;

    private protected Task Fire() =>
        Interlocked.Exchange(ref _fired, 1) == 0 ? _onCompleted() : Task.CompletedTask;
}

/// <summary>A trigger that fires after a number of signals.</summary>
public class CompletionTrigger : Trigger
{
    private int _remaining;

    internal CompletionTrigger(int count, Func<Task> onCompleted, Func<Task>? onError)
        : base(onCompleted, onError)
    {
        if (count < 1)
            throw new ArgumentOutOfRangeException(nameof(count), count, "A count trigger waits for at least one signal.");
        _remaining = count;
    }

    public override Task Signal() => Interlocked.Decrement(ref _remaining) == 0 ? Fire() : Task.CompletedTask;
}

/// <summary>A trigger that fires once the flags signalled so far cover all the flags it waits for.</summary>
public sealed class Trigger<TState> where TState : struct, Enum
{
    private readonly ulong _all;
    private readonly Func<Task> _onCompleted;
    private readonly Func<Task> _onError;
    private ulong _signalled;
    private int _fired;

    internal Trigger(TState all, Func<Task> onCompleted, Func<Task> onError)
    {
        _all = Convert.ToUInt64(all);
        _onCompleted = onCompleted ?? throw new ArgumentNullException(nameof(onCompleted));
        _onError = onError ?? throw new ArgumentNullException(nameof(onError));
    }

    public Task Signal(TState state)
    {
        var bits = Convert.ToUInt64(state);
        ulong signalled, updated;
        do
        {
            signalled = Volatile.Read(ref _signalled);
            updated = signalled | bits;
        } while (Interlocked.CompareExchange(ref _signalled, updated, signalled) != signalled);

        return (updated & _all) == _all && Interlocked.Exchange(ref _fired, 1) == 0 ? _onCompleted() : Task.CompletedTask;
    }

    public Task SignalError() => Interlocked.Exchange(ref _fired, 1) == 0 ? _onError() : Task.CompletedTask;
}
