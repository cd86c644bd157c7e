// Stands in for the maker's FunctionalProgramming library (not available): tuple and disposable helpers.
namespace FunctionalProgramming;

public static class TupleExtensions
{
    /// <summary>Calls <paramref name="f"/> with the items of the tuple as its arguments.</summary>
    public static R Apply<T1, T2, R>(this (T1, T2) t, Func<T1, T2, R> f) => f(t.Item1, t.Item2);

    public static R Apply<T1, T2, T3, R>(this (T1, T2, T3) t, Func<T1, T2, T3, R> f) => f(t.Item1, t.Item2, t.Item3);

    public static R Apply<T1, T2, T3, T4, R>(this (T1, T2, T3, T4) t, Func<T1, T2, T3, T4, R> f) =>
        f(t.Item1, t.Item2, t.Item3, t.Item4);

    /// <summary>The tuple with <paramref name="x"/> added as its last item.</summary>
    public static (T1, T2, T3) Append<T1, T2, T3>(this (T1, T2) t, T3 x) => (t.Item1, t.Item2, x);

    /// <summary>Runs <paramref name="f"/> on the disposable and disposes it once the task has completed.</summary>
    public static async Task Using<TDisposable>(this TDisposable disposable, Func<TDisposable, Task> f)
        where TDisposable : IDisposable
    {
        using (disposable) await f(disposable).ConfigureAwait(false);
    }
}
