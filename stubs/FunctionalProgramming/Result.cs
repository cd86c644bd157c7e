// Stands in for the maker's FunctionalProgramming library (not available): Result<T>, a value or the
// exception that kept it from being made.
namespace FunctionalProgramming;

public readonly struct Result<T>
{
    private readonly T _value;
    private readonly Exception? _error;

    private Result(T value, Exception? error)
    {
        _value = value;
        _error = error;
    }

    internal static Result<T> Success(T value) => new(value, null);
    internal static Result<T> Failure(Exception error) => new(default!, error ?? throw new ArgumentNullException(nameof(error)));

    internal bool IsSuccess => _error is null;
    internal bool IsFailure => _error is not null;

    public static implicit operator Result<T>(T value) => Success(value);
    public static implicit operator Result<T>(Exception error) => Failure(error);

    public R Match<R>(Func<T, R> success, Func<Exception, R> failure) =>
        _error is null ? success(_value) : failure(_error);
}
