/*
 * Value object around one file path that compares equal only by the full path string. The empty
 * string marks an absent name; for it, the path helpers return an empty string instead of calling
 * System.IO.
 */
using AgentModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProjectTree.Application.Domain.Project;

internal sealed class SingleFileName : ValueObject<SingleFileName>
{
    public string Value { get; }
    public string FileNameWithoutExtension { get; }
    internal SingleFileName(string value)
    {
        Value = value ?? throw new ArgumentNullException(nameof(value));
        FileNameWithoutExtension = Path.GetFileNameWithoutExtension(value);
    }

    /// <summary>
    /// SingleOrDefault throws when the collection has two or more entries. An empty collection
    /// gives null, which becomes an InvalidOperationException.
    /// </summary>
    internal static SingleFileName FromCollection(IEnumerable<string> collection)
    {
        return new SingleFileName(collection.SingleOrDefault()
            ?? throw new InvalidOperationException());
    }
    internal static SingleFileName AsEmpty()
    {
        return new SingleFileName(string.Empty);
    }

    internal bool IsEmpty()
    {
        return Value == string.Empty;
    }

    protected override IEnumerable<object> GetEqualityAttributes()

    {
        yield return Value;
    }

    internal string GetRelativeFileName(string path)
    {
        return IsEmpty()
            ? string.Empty
            : Path.GetRelativePath(path, Value);
    }
    /// <summary>
    /// For a bare name such as "a.txt", GetDirectoryName returns an empty string rather than null;
    /// a null result, as for a root path, throws.
    /// </summary>
    internal string GetFilePath()
    {
        return IsEmpty()
            ? string.Empty
            : Path.GetDirectoryName(Value) ?? throw new InvalidOperationException();
    }

    public override string ToString()
    {
        return Value;
    }
}
