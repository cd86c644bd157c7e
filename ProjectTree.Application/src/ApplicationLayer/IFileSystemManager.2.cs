/*
 * Declares a single check of whether a file with the given name exists.
 */
namespace ProjectTree.Application.ApplicationLayer;

public interface IFileSystemManager
{
    bool ExistFile(string fileName);
}
