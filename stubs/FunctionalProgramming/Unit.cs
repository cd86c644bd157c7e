// Stands in for the maker's FunctionalProgramming library (not available): Unit and Error.
namespace FunctionalProgramming;

/// <summary>The one value of a computation that gives nothing back.</summary>
public readonly struct Unit
{
    public static readonly Unit Default = default;
}

/// <summary>An error told by its message.</summary>
public sealed class Error(string message)
{
    public string Message { get; } = message;

    public override string ToString() => Message;
}
