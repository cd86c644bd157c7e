/*
 * Wraps one file path as a value object compared by its full string, where an empty string stands
 * for no file. The path helpers return empty strings in that case instead of calling System.IO.
 */
using AgentModel;
using FunctionalProgramming;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProjectTree.Application.Domain.Project;

internal sealed class SingleFileName : ValueObject<SingleFileName>
{
    public string Value { get; }

    public string FileNameWithoutExtension { get; }

    internal SingleFileName(
        string value)
    {
        Value = value ?? throw new ArgumentNullException(nameof(value));
        FileNameWithoutExtension = Path.GetFileNameWithoutExtension(value);
    }

    /// <summary>
    /// Requires exactly one element: two or more make SingleOrDefault throw, and an empty sequence
    /// or a null element throws InvalidOperationException.
    /// </summary>
    internal static SingleFileName FromCollection(IEnumerable<string> collection)
    {
        return new SingleFileName(collection.SingleOrDefault() ?? throw new InvalidOperationException());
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
        if(!IsEmpty())
        {
            // For example, base /proj and value /proj/src/a.txt give src/a.txt.
            return Path.GetRelativePath(path, Value);
        }

        return string.Empty;
    }

    internal string GetFilePath()
    {
        string path = IsEmpty() ? 
            string.Empty :
            Path.GetDirectoryName(Value) ?? throw new InvalidOperationException();

        return path;
    }

    public override string ToString()
    {
        return Value;
    }
}
