/*
 * A request with no data whose type alone asks for the project metadata.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain;

namespace ProjectTree.Application.Messages.ProjectRepository;

internal sealed class LoadMetaData
{
    public LoadMetaData()
    {
    }
}
