// Stands in for the maker's FunctionalProgramming library (not available): the functions meant to be
// imported with `using static FunctionalProgramming.Prelude`.
namespace FunctionalProgramming;

public static class Prelude
{
    public static OptionNone None => default;

    public static Option<T> Some<T>(T value) => Option<T>.Of(value);

    /// <summary>Some(Unit): the start of a chain that has no value of its own.</summary>
    public static Option<Unit> Some() => Option<Unit>.Of(Unit.Default);

    public static Result<T> Ok<T>(T value) => Result<T>.Success(value);

    /// <summary>Gives a lambda its delegate type.</summary>
    public static Func<R> Fun<R>(Func<R> function) => function;

    public static Func<T, R> Fun<T, R>(Func<T, R> function) => function;

    public static Result<T> TryCatch<T>(Func<T> function)
    {
        try
        {
            return Result<T>.Success(function());
        }
        catch (Exception error)
        {
            return Result<T>.Failure(error);
        }
    }

    public static Result<Unit> TryCatch(Action action) => TryCatch(() =>
    {
        action();
        return Unit.Default;
    });

    public static async Task<Result<Unit>> TryCatch(Func<Task> function)
    {
        try
        {
            await function().ConfigureAwait(false);
            return Result<Unit>.Success(Unit.Default);
        }
        catch (Exception error)
        {
            return Result<Unit>.Failure(error);
        }
    }

    public static async Task<Result<T>> TryCatch<T>(Func<Task<T>> function)
    {
        try
        {
            return Result<T>.Success(await function().ConfigureAwait(false));
        }
        catch (Exception error)
        {
            return Result<T>.Failure(error);
        }
    }

    /// <summary>The task that the async function gives is awaited too; its fault fails the result.</summary>
    public static async Task<Result<Unit>> TryCatch(Func<Task<Task>> function)
    {
        try
        {
            await (await function().ConfigureAwait(false)).ConfigureAwait(false);
            return Result<Unit>.Success(Unit.Default);
        }
        catch (Exception error)
        {
            return Result<Unit>.Failure(error);
        }
    }

    /// <summary>A failed result of the async function is the failed result of the call.</summary>
    public static async Task<Result<T>> TryCatch<T>(Func<Task<Result<T>>> function)
    {
        try
        {
            return await function().ConfigureAwait(false);
        }
        catch (Exception error)
        {
            return Result<T>.Failure(error);
        }
    }

    /// <summary>Runs the function and fails with an OperationCanceledException once the token is cancelled.</summary>
    public static async Task<Result<Unit>> TryCatch(Func<Task> function, CancellationToken token)
    {
        try
        {
            token.ThrowIfCancellationRequested();
            await function().WaitAsync(token).ConfigureAwait(false);
            return Result<Unit>.Success(Unit.Default);
        }
        catch (Exception error)
        {
            return Result<Unit>.Failure(error);
        }
    }
}
