/*
 * Holds a component's list of single file names as a value compared only by that list, and records
 * whether the entries share one name without extension, which FileNameWithoutExtension then
 * returns.
 */
using System.Collections.Generic;
using System.Linq;
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

internal class FileNames : ValueObject<FileNames>
{
    private readonly string? _nameWithoutExtension;

    internal static FileNames Empty => new FileNames();

    internal FList<SingleFileName> Value { get; }

    internal bool IsDifferentNames { get; }

    public string FileNameWithoutExtension
    {
        get
        {
            if (!IsDifferentNames)
                return _nameWithoutExtension!;

            // This is reached only when the entries carry more than one distinct name, so callers
            // must check IsDifferentNames first.
            throw new System.InvalidOperationException();
        }
    }

    private FileNames()
    {
        Value = FList.CreateRange<SingleFileName>();
        _nameWithoutExtension = string.Empty;
    }

    internal FileNames(FList<SingleFileName> value)
    {
        if (value.IsEmpty)
            throw new System.InvalidOperationException();

        Value = value;

        // For two entries both named Main without extension, one distinct name remains, so
        // IsDifferentNames is false and Main is kept. A third entry named Other makes it true and
        // stores null.
        string[] distinctNames = value
            .Select(item => item.FileNameWithoutExtension)
            .Distinct()
            .ToArray();

        IsDifferentNames = distinctNames.Length > 1;
        _nameWithoutExtension = IsDifferentNames ? null : distinctNames.First();
    }

    protected override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return Value;
    }

    internal FList<string> GetRelativeFileNames(string path)
    {
        return Value.Select(f => f.GetRelativeFileName(path));
    }
}
