/*
 * Empty abstract base that groups all file-system request messages under one type.
 */
namespace ProjectTree.Application.Messages.FileSystem;

public abstract class FileSystemManagerMessage { }
