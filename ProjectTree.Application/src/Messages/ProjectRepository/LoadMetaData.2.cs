/*
 * Parameterless request to load metadata; it carries no data.
 */
namespace ProjectTree.Application.Messages.ProjectRepository;

internal sealed class LoadMetaData
{
    public LoadMetaData()
    {
    }
}
