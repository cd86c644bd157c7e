/*
 * Empty abstract base class shared by the file system requests, so a handler can accept them as
 * one type.
 */
namespace ProjectTree.Application.Messages.FileSystem;

public abstract class FileSystemManagerMessage
{
}
