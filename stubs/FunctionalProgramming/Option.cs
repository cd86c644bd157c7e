// Stands in for the maker's FunctionalProgramming library (not available): Option<T>, a value that
// is there (Some) or not (None). An Option never holds null: Some(null) and a null converted to an
// Option are None.
using System.Diagnostics.CodeAnalysis;

namespace FunctionalProgramming;

/// <summary>The None that converts to an <see cref="Option{T}"/> of any T.</summary>
public readonly struct OptionNone;

public readonly struct Option<T> : IEquatable<Option<T>>
{
    private readonly T _value;

    private Option(T value)
    {
        _value = value;
        IsSome = true;
    }

    public static Option<T> None => default;

    internal bool IsSome { get; }
    internal bool IsNone => !IsSome;

    /// <summary>Some(value), or None when value is null.</summary>
    internal static Option<T> Of(T value) => value is null ? default : new Option<T>(value);

    public static implicit operator Option<T>(T value) => Of(value);
    public static implicit operator Option<T>(OptionNone none) => default;

    internal bool TryGet([MaybeNullWhen(false)] out T value)
    {
        value = _value;
        return IsSome;
    }

    public R Match<R>(Func<T, R> some, Func<R> none) => IsSome ? some(_value) : none();

    public void Match(Action<T> some, Action none)
    {
        if (IsSome) some(_value);
        else none();
    }

    public Option<T> ThrowIfNone() =>
        IsSome ? this : throw new InvalidOperationException($"Option<{typeof(T).Name}> has no value.");

    public Option<T> ThrowIfNone<TException>() where TException : Exception, new() =>
        IsSome ? this : throw new TException();

    public Option<T> ThrowIfNone<TException>(Func<TException> exception) where TException : Exception =>
        IsSome ? this : throw exception();

    /// <summary>Runs <paramref name="action"/> when None; gives the option on.</summary>
    public Option<T> IfNone(Action action)
    {
        if (IsNone) action();
        return this;
    }

    /// <summary>Runs <paramref name="action"/> on the value when it satisfies <paramref name="predicate"/>; gives the option on.</summary>
    public Option<T> If(Func<T, bool> predicate, Action<T> action)
    {
        if (IsSome && predicate(_value)) action(_value);
        return this;
    }

    public bool Equals(Option<T> other) =>
        IsSome == other.IsSome && (IsNone || EqualityComparer<T>.Default.Equals(_value, other._value));

    public override bool Equals(object? obj) => obj is Option<T> other && Equals(other);
    public override int GetHashCode() => IsSome ? HashCode.Combine(true, _value) : 0;
    public override string ToString() => IsSome ? $"Some({_value})" : "None";
}
