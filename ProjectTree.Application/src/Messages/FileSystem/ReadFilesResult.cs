/*
 * Result of a file read, carrying the file data as an immutable array.
 */
using ProjectTree.Application.BoundaryObjects;
using System.Collections.Immutable;

namespace ProjectTree.Application.Messages.FileSystem;

public sealed class ReadFilesResult(ImmutableArray<FileData> files)
{
    public ImmutableArray<FileData> Files { get; } = files;
}
