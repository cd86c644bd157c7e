// Stands in for the maker's FunctionalProgramming library (not available): the Task pipeline. Each step
// awaits the one before it; a fault skips the later steps and reaches the caller, or the error sink
// ForwardExceptions.
namespace FunctionalProgramming;

public static class TaskEx
{
    public static Task<T> AsTask<T>(this T value) => Task.FromResult(value);

    public static Task<T> Return<T>(this T value) => Task.FromResult(value);

    public static async Task Then(this Task task, Func<Task> next)
    {
        await task.ConfigureAwait(false);
        await next().ConfigureAwait(false);
    }

    public static async Task Then(this Task task, Action next)
    {
        await task.ConfigureAwait(false);
        next();
    }

    public static async Task<R> Then<R>(this Task task, Func<R> next)
    {
        await task.ConfigureAwait(false);
        return next();
    }

    public static async Task<R> Then<R>(this Task task, Func<Task<R>> next)
    {
        await task.ConfigureAwait(false);
        return await next().ConfigureAwait(false);
    }

    public static async Task<R> Then<T, R>(this Task<T> task, Func<T, R> next) => next(await task.ConfigureAwait(false));

    public static async Task<R> Then<T, R>(this Task<T> task, Func<T, Task<R>> next) =>
        await next(await task.ConfigureAwait(false)).ConfigureAwait(false);

    public static async Task Then<T>(this Task<T> task, Func<T, Task> next) =>
        await next(await task.ConfigureAwait(false)).ConfigureAwait(false);

    public static async Task Then<T>(this Task<T> task, Action<T> next) => next(await task.ConfigureAwait(false));

    /// <summary>Runs a side effect on the value and gives the value on.</summary>
    public static async Task<T> Peek<T>(this Task<T> task, Func<T, Task> action)
    {
        var value = await task.ConfigureAwait(false);
        await action(value).ConfigureAwait(false);
        return value;
    }

    public static async Task<T> Peek<T>(this Task<T> task, Action<T> action)
    {
        var value = await task.ConfigureAwait(false);
        action(value);
        return value;
    }

    public static async Task<(T1, T2)> Append<T1, T2>(this Task<T1> task, Task<T2> other)
    {
        var first = await task.ConfigureAwait(false);
        return (first, await other.ConfigureAwait(false));
    }

    public static async Task Ignore<T>(this Task<T> task) => await task.ConfigureAwait(false);

    /// <summary>Hands a fault of the task to <paramref name="handler"/> instead of the caller.</summary>
    public static async Task ForwardExceptions(this Task task, Func<Exception, Task> handler)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception error)
        {
            await handler(error).ConfigureAwait(false);
        }
    }
}
