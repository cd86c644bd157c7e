// Stands in for the maker's FunctionalProgramming library (not available): tuple and disposable helpers.
namespace FunctionalProgramming;

public static class TupleExtensions
{
    /// <summary>Calls <paramref name="f"/> with the items of the tuple as its arguments.</summary>
    public static R Apply<T1, T2, R>(this (T1, T2) t, Func<T1, T2, R> f) => f(t.Item1, t.Item2);

    /// <summary>Runs <paramref name="f"/> on the disposable and disposes it once the task has completed.</summary>
    public static async Task Using<TDisposable>(this TDisposable disposable, Func<TDisposable, Task> f)
        where TDisposable : IDisposable
    {
        using (disposable) await f(disposable).ConfigureAwait(false);
    }
}
