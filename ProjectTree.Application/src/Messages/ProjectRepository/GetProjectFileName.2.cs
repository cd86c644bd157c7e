/*
 * Parameterless request for the project file name; it carries no data.
 */
namespace ProjectTree.Application.Messages.ProjectRepository;

public class GetProjectFileName
{
    public GetProjectFileName()
    {
    }
}
