// Stands in for the maker's FunctionalProgramming library (not available): the operations on Option<T>
// and on the async pipeline Task<Option<T>>, where the task is awaited and the same operation applied.
namespace FunctionalProgramming;

public static class OptionExtensions
{
    /// <summary>Some(value), or None when the value is null.</summary>
    public static Option<T> AsOption<T>(this T value) => Option<T>.Of(value);

    public static Option<T> Some<T>(this T value) => Option<T>.Of(value);

    public static Option<V> GetValueOrNone<K, V>(this IDictionary<K, V> dictionary, K key) =>
        dictionary.TryGetValue(key, out var value) ? Option<V>.Of(value) : default;

    /// <summary>A map to null gives None.</summary>
    public static Option<R> Map<T, R>(this Option<T> option, Func<T, R> map) =>
        option.TryGet(out var value) ? Option<R>.Of(map(value)) : default;

    public static async Task<Option<R>> Map<T, R>(this Option<T> option, Func<T, Task<R>> map) =>
        option.TryGet(out var value) ? Option<R>.Of(await map(value).ConfigureAwait(false)) : default;

    public static Option<R> Bind<T, R>(this Option<T> option, Func<T, Option<R>> bind) =>
        option.TryGet(out var value) ? bind(value) : default;

    public static Option<T> Where<T>(this Option<T> option, Func<T, bool> predicate) =>
        option.TryGet(out var value) && predicate(value) ? option : default;

    public static Option<T> Tap<T>(this Option<T> option, Action<T> action)
    {
        if (option.TryGet(out var value)) action(value);
        return option;
    }

    /// <summary>Awaits the action on the value, then gives the same option.</summary>
    public static async Task<Option<T>> Tap<T>(this Option<T> option, Func<T, Task> action)
    {
        if (option.TryGet(out var value)) await action(value).ConfigureAwait(false);
        return option;
    }

    public static Option<T> OrElse<T>(this Option<T> option, Option<T> other) => option.IsSome ? option : other;

    public static Option<T> OrElse<T>(this Option<T> option, Func<Option<T>> other) => option.IsSome ? option : other();

    public static Option<T> Or<T>(this Option<T> option, Func<Option<T>> other) => option.OrElse(other);

    public static T GetOrElse<T>(this Option<T> option, T other) => option.TryGet(out var value) ? value : other;

    public static T GetOrElse<T>(this Option<T> option, Func<T> other) => option.TryGet(out var value) ? value : other();

    /// <summary>The value, or the default of T when None.</summary>
    public static T GetOrElse<T>(this Option<T> option) => option.TryGet(out var value) ? value : default!;

    public static T Unwrap<T>(this Option<T> option) =>
        option.TryGet(out var value)
            ? value
            : throw new InvalidOperationException($"Option<{typeof(T).Name}> has no value to unwrap.");

    public static T ValueOrThrow<T>(this Option<T> option, Func<Exception> exception) =>
        option.TryGet(out var value) ? value : throw exception();

    /// <summary>None gives a failed result with an InvalidOperationException.</summary>
    public static Result<T> ToResult<T>(this Option<T> option) =>
        option.TryGet(out var value)
            ? Result<T>.Success(value)
            : Result<T>.Failure(new InvalidOperationException($"Option<{typeof(T).Name}> has no value."));

    public static Result<T> ToResult<T>(this Option<T> option, Func<Exception> exception) =>
        option.TryGet(out var value) ? Result<T>.Success(value) : Result<T>.Failure(exception());

    /// <summary>Awaits <paramref name="then"/> or <paramref name="else"/> on the value, as the predicate
    /// says; None runs neither. Gives the same option.</summary>
    public static async Task<Option<T>> IfElse<T>(this Option<T> option, Func<T, bool> predicate,
        Func<T, Task> then, Func<T, Task> @else)
    {
        if (option.TryGet(out var value))
            await (predicate(value) ? then(value) : @else(value)).ConfigureAwait(false);
        return option;
    }

    /// <summary>Drops the option: a completed task.</summary>
    public static Task Ignore<T>(this Option<T> option) => Task.CompletedTask;

    // ---- the async pipeline: Task<Option<T>> ----

    /// <summary>Awaits the task; a null result is None.</summary>
    public static async Task<Option<T>> AsOption<T>(this Task<T> task) => Option<T>.Of(await task.ConfigureAwait(false));

    public static async Task<Option<R>> Map<T, R>(this Task<Option<T>> task, Func<T, R> map) =>
        (await task.ConfigureAwait(false)).Map(map);

    public static async Task<Option<R>> Map<T, R>(this Task<Option<T>> task, Func<T, Task<R>> map) =>
        await (await task.ConfigureAwait(false)).Map(map).ConfigureAwait(false);

    public static async Task<Option<T>> Tap<T>(this Task<Option<T>> task, Action<T> action) =>
        (await task.ConfigureAwait(false)).Tap(action);

    public static async Task<Option<T>> Tap<T>(this Task<Option<T>> task, Func<T, Task> action) =>
        await (await task.ConfigureAwait(false)).Tap(action).ConfigureAwait(false);

    public static async Task<Option<T>> Where<T>(this Task<Option<T>> task, Func<T, bool> predicate) =>
        (await task.ConfigureAwait(false)).Where(predicate);

    public static async Task<Option<R>> Select<T, R>(this Task<Option<T>> task, Func<T, R> map) =>
        (await task.ConfigureAwait(false)).Map(map);

    /// <summary>Awaits <paramref name="action"/> when the option is None; gives the same option.</summary>
    public static async Task<Option<T>> IfNone<T>(this Task<Option<T>> task, Func<Task> action)
    {
        var option = await task.ConfigureAwait(false);
        if (option.IsNone) await action().ConfigureAwait(false);
        return option;
    }

    public static async Task<T> GetOrElse<T>(this Task<Option<T>> task, Func<T> other) =>
        (await task.ConfigureAwait(false)).GetOrElse(other);

    public static async Task<Result<T>> ToResult<T>(this Task<Option<T>> task, Func<Exception> exception) =>
        (await task.ConfigureAwait(false)).ToResult(exception);

    public static async Task<R> Match<T, R>(this Task<Option<T>> task, Func<T, R> Some, Func<R> None) =>
        (await task.ConfigureAwait(false)).Match(Some, None);

    /// <summary>Awaits <paramref name="action"/> on the value when it satisfies <paramref name="predicate"/>;
    /// gives the same option.</summary>
    public static async Task<Option<T>> If<T>(this Task<Option<T>> task, Func<T, bool> predicate, Func<T, Task> action)
    {
        var option = await task.ConfigureAwait(false);
        if (option.TryGet(out var value) && predicate(value)) await action(value).ConfigureAwait(false);
        return option;
    }

    public static async Task<Option<T>> IfElse<T>(this Task<Option<T>> task, Func<T, bool> predicate,
        Func<T, Task> then, Func<T, Task> @else) =>
        await (await task.ConfigureAwait(false)).IfElse(predicate, then, @else).ConfigureAwait(false);

    /// <summary>Runs <paramref name="action"/> once the task has completed, whether its option is Some or None.</summary>
    public static async Task MatchAll<T>(this Task<Option<T>> task, Func<Task> action)
    {
        await task.ConfigureAwait(false);
        await action().ConfigureAwait(false);
    }
}
