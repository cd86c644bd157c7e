/*
 * Pairs a file name with its read-only byte content; both are fixed when the object is
 * constructed.
 */
using System;

namespace ProjectTree.Application.BoundaryObjects
{
    public sealed class FileData
    {
        public FileData(string fileName, ReadOnlyMemory<byte> data)
        {
            FileName = fileName;
            Data = data;
        }

        public string FileName { get; }
        public ReadOnlyMemory<byte> Data { get; }
    }
}
