/*
 * A file name paired with its raw bytes. ReadOnlyMemory only references the caller's buffer and
 * does not copy the data.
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
