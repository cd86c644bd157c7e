/*
 * An immutable value object over a non-empty list of SingleFileName entries, with equality based
 * only on that list. It works out once whether the entries share one name without extension: "a.c"
 * and "a.h" share "a", while "a.c" and "b.c" differ. That shared name can only be read when it
 * exists. Distinct uses case-sensitive comparison, so "A.c" and "a.h" count as different.
 */
using AgentModel;
using FunctionalProgramming;
namespace ProjectTree.Application.Domain.Project;

internal class FileNames : ValueObject<FileNames>
{
    /// <summary>
    /// Returns a new instance on each access, built by the private constructor; it is the only way
    /// to get an empty list.
    /// </summary>
    internal static FileNames Empty => new();

    private readonly string _nameWithoutExtension;

    internal FList<SingleFileName> Value { get; }

    internal bool IsDifferentNames { get; }

    /// <summary>
    /// Throws whenever the entries have more than one distinct name, since there is then no single
    /// name to return.
    /// </summary>
    public string FileNameWithoutExtension => IsDifferentNames ? throw new InvalidOperationException() : _nameWithoutExtension;

    private FileNames()
    {
        Value = [];
        _nameWithoutExtension = string.Empty;
    }

    internal FileNames(FList<SingleFileName> value)
    {
        if(value.IsEmpty)
        {
            throw new InvalidOperationException();
        }
        Value = value;
        var distinct = value.Select(static item => item.FileNameWithoutExtension).Distinct().ToArray();
        IsDifferentNames = distinct.Length > 1;
        // Distinct leaves at least one name because an empty list was already rejected, so First
        // cannot fail here.
        _nameWithoutExtension = IsDifferentNames ? null : distinct.First();
    }

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Value;
    }

    internal FList<string> GetRelativeFileNames(string path)
    {
        return Value.Select(f => f.GetRelativeFileName(path));
    }
}
