/*
 * A request with no data; its type alone asks for the project file name.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain;

namespace ProjectTree.Application.Messages.ProjectRepository;

public class GetProjectFileName
{
    public GetProjectFileName()
    {
    }
}
