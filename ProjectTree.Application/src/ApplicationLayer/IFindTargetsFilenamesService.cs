/*
 * Declares listing the file names of targets.
 */
namespace ProjectTree.Application.ApplicationLayer;

public interface IFindTargetsFilenamesService
{
    IEnumerable<string> Find();
}
