/*
 * Declares a check of whether a named file exists.
 */
namespace ProjectTree.Application.ApplicationLayer;

public interface IFileSystemManager
{
    public bool ExistFile(string fileName);
}
