/*
 * Handles file-system requests as a message agent: the constructor registers one handler per
 * message type, and the base agent routes each incoming message to it. Directory creation and
 * deletion first check existence. ReadFiles reads files in parallel and replies to the sender from
 * a finally block; ExistFile is a direct synchronous call.
 */
using System;
using System.Buffers;
using System.IO;
using System.Threading.Channels;
using System.Collections.Immutable;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using Open.ChannelExtensions;
using ProjectTree.Application.ApplicationLayer;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Messages.FileSystem;
using FileMode = System.IO.FileMode;

namespace ProjectTree.Infrastructure.Details;

internal class FileSystemManager : BaseReplyAgent<Application.Messages.FileSystem.FileSystemManagerMessage>,
                                   IFileSystemManager
{
    public FileSystemManager(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, null, logAgent)
    {
        RegisterHandler<ReadFiles>(Handle);
        RegisterHandler<DeleteDirectory>(Handle);
        RegisterHandler<CreateDirectoryIfNotExist>(Handle);
        RegisterHandler<CreateFile>(Handle);
    }
    
    /// <summary>
    /// Prepares for the file only by creating its parent directory when missing.
    /// </summary>
    private void Handle(CreateFile c)
    {
        // GetDirectoryName returns null for a root path, which becomes an
        // InvalidOperationException here.
        var directoryName = Path.GetDirectoryName(c.FileName) ?? throw new InvalidOperationException();

        if(Directory.Exists(directoryName) is false)
            Directory.CreateDirectory(directoryName);
    }

    private static void Handle(CreateDirectoryIfNotExist c)
    {
        if(Directory.Exists(c.Directory) is false)
            Directory.CreateDirectory(c.Directory);
    }
    
    private static void Handle(DeleteDirectory msg)
    {
        if(Directory.Exists(msg.Path))
            Directory.Delete(msg.Path, recursive: true);
    }

    private async Task Handle(ReadFiles msg)
    {
        var list = ImmutableArray.CreateBuilder<FileData>();

        try
        {
            var channel = msg.FileNames.ToChannel();

            // At most ProcessorCount files are opened and read at the same time.
            var count = Environment.ProcessorCount;
        
            var tupleStream = channel
                .PipeAsync<string, (string filename, Memory<byte> buffer)>(count, async (file) =>
                {
                    await using var fileStream = new FileStream(file, new FileStreamOptions
                    {
                        Access = FileAccess.Read,
                        Mode = FileMode.Open,
                        Options = FileOptions.Asynchronous
                    });

                    var data = AllocBuffer(fileStream.Length);

                    // A short read throws and aborts the batch; the finally block still replies
                    // with the files collected so far.
                    if ((int)fileStream.Length != await fileStream.ReadAsync(data))
                        throw new InvalidOperationException();
                    
                    return (file, data);
                });

            await tupleStream
                .ReadAll(tuple => { list.Add(new FileData(tuple.filename, tuple.buffer)); });
        
            static Memory<byte> AllocBuffer(long length)
            {
                const int factor = 1024;
                    
                // Rounds the allocation up to a multiple of 1024: a 2500-byte file gives 2*1024 +
                // 1024 = 3072 bytes, 2048 stays 2048, and the memory is sliced back to the real
                // length.
                var size = Math.DivRem(length, factor, out var reminder) * factor + (reminder is not 0 ? factor : 0);
            
                return new byte[size].AsMemory(0, (int)length);
            }
        }
        finally
        {
            // Sending from finally means the sender gets a ReadFilesResult even when a read fails,
            // possibly empty or partial.
            await msg.Sender.Send(new ReadFilesResult(list.ToImmutable()));
        }
    }

    public bool ExistFile(string fileName) => File.Exists(fileName);
}
