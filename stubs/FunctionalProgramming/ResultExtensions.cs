// Stands in for the maker's FunctionalProgramming library (not available): the operations on
// Result<T> and on the async pipeline Task<Result<T>>. A faulted task becomes a failed result.
namespace FunctionalProgramming;

public static class ResultExtensions
{
    public static Result<R> Map<T, R>(this Result<T> result, Func<T, R> map) =>
        result.Match(value => Result<R>.Success(map(value)), Result<R>.Failure);

    public static Result<R> Bind<T, R>(this Result<T> result, Func<T, Result<R>> bind) =>
        result.Match(bind, Result<R>.Failure);

    public static Task<Result<R>> Bind<T, R>(this Result<T> result, Func<T, Task<Result<R>>> bind) =>
        result.Match(bind, error => Task.FromResult(Result<R>.Failure(error)));

    public static Result<T> Tap<T>(this Result<T> result, Action<T> action)
    {
        if (result.IsSuccess) result.Match(value => { action(value); return Unit.Default; }, _ => Unit.Default);
        return result;
    }

    public static async Task<Result<T>> Tap<T>(this Result<T> result, Func<T, Task> action)
    {
        if (result.IsSuccess) await result.Match(action, _ => Task.CompletedTask).ConfigureAwait(false);
        return result;
    }

    /// <summary>Hands a failure to <paramref name="onError"/>; a success ends here.</summary>
    public static Unit MatchError<T>(this Result<T> result, Action<Exception> onError) =>
        result.Match(_ => Unit.Default, error => { onError(error); return Unit.Default; });

    /// <summary>All the values, or the first failure.</summary>
    public static Result<IEnumerable<T>> Sequence<T>(this IEnumerable<Result<T>> results)
    {
        var values = new List<T>();
        foreach (var result in results)
        {
            if (result.IsFailure) return result.Match(_ => default!, Result<IEnumerable<T>>.Failure);
            values.Add(result.Match(value => value, _ => default!));
        }
        return Result<IEnumerable<T>>.Success(values);
    }

    public static Result<R> Select<T, R>(this Result<T> result, Func<T, R> map) => result.Map(map);

    public static Result<R> SelectMany<T, U, R>(this Result<T> result, Func<T, Result<U>> bind, Func<T, U, R> project) =>
        result.Bind(t => bind(t).Map(u => project(t, u)));

    public static Task<Result<R>> SelectMany<T, U, R>(this Result<T> result, Func<T, Task<Result<U>>> bind,
        Func<T, U, R> project) =>
        result.Bind(async t => (await bind(t).ConfigureAwait(false)).Map(u => project(t, u)));

    // ---- the async pipeline: Task<Result<T>> ----

    /// <summary>Awaits the task; a fault becomes a failed result.</summary>
    private static async Task<Result<T>> Settle<T>(this Task<Result<T>> task)
    {
        try
        {
            return await task.ConfigureAwait(false);
        }
        catch (Exception error)
        {
            return Result<T>.Failure(error);
        }
    }

    public static async Task<Result<R>> Map<T, R>(this Task<Result<T>> task, Func<T, R> map) =>
        (await task.Settle().ConfigureAwait(false)).Map(map);

    public static async Task<Result<R>> Bind<T, R>(this Task<Result<T>> task, Func<T, Result<R>> bind) =>
        (await task.Settle().ConfigureAwait(false)).Bind(bind);

    public static async Task<Result<R>> Select<T, R>(this Task<Result<T>> task, Func<T, R> map) =>
        (await task.Settle().ConfigureAwait(false)).Map(map);

    public static async Task<Result<R>> SelectMany<T, U, R>(this Task<Result<T>> task, Func<T, Result<U>> bind,
        Func<T, U, R> project) =>
        (await task.Settle().ConfigureAwait(false)).SelectMany(bind, project);

    public static async Task<Result<T>> Tap<T>(this Task<Result<T>> task, Func<T, Task> action) =>
        await (await task.Settle().ConfigureAwait(false)).Tap(action).ConfigureAwait(false);

    /// <summary>Runs <paramref name="action"/> after a success or a failure, then gives the result on.</summary>
    public static async Task<Result<T>> Finally<T>(this Task<Result<T>> task, Func<Task> action)
    {
        var result = await task.Settle().ConfigureAwait(false);
        await action().ConfigureAwait(false);
        return result;
    }

    /// <summary>Hands a failure (a faulted task too) to <paramref name="onError"/>, and a success to
    /// <paramref name="onSuccess"/> when one is given.</summary>
    public static async Task MatchError<T>(this Task<Result<T>> task, Func<Exception, Task> onError,
        Func<T, Task>? onSuccess = null)
    {
        var result = await task.Settle().ConfigureAwait(false);
        await result.Match(value => onSuccess?.Invoke(value) ?? Task.CompletedTask, onError).ConfigureAwait(false);
    }

    public static async Task<R> Match<T, R>(this Task<Result<T>> task, Func<T, R> success, Func<Exception, R> failure) =>
        (await task.Settle().ConfigureAwait(false)).Match(success, failure);

    /// <summary>Hands a failure (a faulted task too) to <paramref name="onError"/>.</summary>
    public static Task OnFailure<T>(this Task<Result<T>> task, Func<Exception, Task> onError) => task.MatchError(onError);
}
