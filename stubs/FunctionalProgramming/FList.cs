// Stands in for the maker's FunctionalProgramming library (not available): FList<T>, an immutable
// list that compares by its items.
using System.Collections;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;

namespace FunctionalProgramming;

[CollectionBuilder(typeof(FList), nameof(FList.CreateRange))]
public sealed class FList<T> : IReadOnlyCollection<T>, IEquatable<FList<T>>
{
    private readonly ImmutableList<T> _items;

    private FList(ImmutableList<T> items) => _items = items;

    public static FList<T> Empty { get; } = new(ImmutableList<T>.Empty);

    internal static FList<T> From(IEnumerable<T> items) =>
        items as FList<T> ?? Wrap(ImmutableList.CreateRange(items));

    private static FList<T> Wrap(ImmutableList<T> items) => items.IsEmpty ? Empty : new FList<T>(items);

    public static implicit operator FList<T>(FListEmpty empty) => Empty;

    public int Count => _items.Count;
    public bool IsEmpty => _items.IsEmpty;

    /// <summary>The first item; an empty list has none and throws.</summary>
    public T Head => _items.IsEmpty ? throw new InvalidOperationException("An empty FList has no head.") : _items[0];

    /// <summary>The items after the first; empty for an empty list.</summary>
    public FList<T> Tail => _items.IsEmpty ? Empty : Wrap(_items.RemoveAt(0));

    public FList<T> AddFirst(T item) => Wrap(_items.Insert(0, item));
    public FList<T> AddLast(T item) => Wrap(_items.Add(item));
    public FList<T> Add(T item) => AddLast(item);
    public FList<T> AddRangeFirst(IEnumerable<T> items) => Wrap(_items.InsertRange(0, items));
    public FList<T> AddRangeLast(IEnumerable<T> items) => Wrap(_items.AddRange(items));

    /// <summary>Removes the first item equal to <paramref name="item"/>.</summary>
    public FList<T> Remove(T item) => Wrap(_items.Remove(item));

    public FList<R> Select<R>(Func<T, R> map) => FList<R>.From(_items.Select(map));
    public FList<R> SelectMany<R>(Func<T, IEnumerable<R>> map) => FList<R>.From(_items.SelectMany(map));

    /// <summary>Maps each item and keeps the values of the Somes.</summary>
    public FList<R> Choose<R>(Func<T, Option<R>> choose)
    {
        var builder = ImmutableList.CreateBuilder<R>();
        foreach (var item in _items)
            if (choose(item).TryGet(out var value)) builder.Add(value);
        return FList<R>.From(builder.ToImmutable());
    }

    public FList<T> Distinct() => From(_items.Distinct());

    public void ForEach(Action<T> action)
    {
        foreach (var item in _items) action(item);
    }

    /// <summary>Starts the action on every item and completes when all have completed.</summary>
    public Task ForEach(Func<T, Task> action) => Task.WhenAll(_items.Select(action).ToArray());

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public bool Equals(FList<T>? other) =>
        other is not null && (ReferenceEquals(this, other) || _items.SequenceEqual(other._items));

    public override bool Equals(object? obj) => obj is FList<T> other && Equals(other);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var item in _items) hash.Add(item);
        return hash.ToHashCode();
    }

    public override string ToString() => $"[{string.Join(", ", _items)}]";
}

/// <summary>The empty FList that converts to an <see cref="FList{T}"/> of any T.</summary>
public readonly struct FListEmpty
{
    public FList<T> Add<T>(T item) => FList<T>.Empty.Add(item);
}

public static class FList
{
    public static FListEmpty Empty => default;

    public static FList<T> CreateRange<T>(params T[] items) => FList<T>.From(items);

    /// <summary>Also builds the list of a collection expression: <c>FList&lt;T&gt; list = [a, .. rest];</c></summary>
    public static FList<T> CreateRange<T>(ReadOnlySpan<T> items) => FList<T>.From(items.ToArray());

    public static FList<T> ToFList<T>(this IEnumerable<T> items) => FList<T>.From(items);

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items) action(item);
    }
}

public static class FListInterlocked
{
    /// <summary>Replaces the list at <paramref name="location"/> with <paramref name="update"/> of it and
    /// <paramref name="arg"/>, again while another thread changed it in between.</summary>
    public static FList<T> Update<T, TArg>(ref FList<T> location, Func<FList<T>, TArg, FList<T>> update, TArg arg)
    {
        while (true)
        {
            var current = Volatile.Read(ref location);
            var updated = update(current, arg);
            if (ReferenceEquals(Interlocked.CompareExchange(ref location, updated, current), current))
                return updated;
        }
    }
}
