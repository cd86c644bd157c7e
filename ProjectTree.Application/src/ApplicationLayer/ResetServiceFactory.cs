/*
 * Holds the error handler, log agent and project repository agent injected once. It builds a fresh
 * ResetService for each reset request, pairing those shared agents with that request's context so
 * that each run answers on its own return channel.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer;
internal class ResetServiceFactory : IResetServiceFactory
{
    private IAgent<Exception> _errorHandler;
    private IAgent<AgentModel.Contract.LogMessage> _logAgent;
    private IRepositoryAgent<Project> _projectRepo;

    public ResetServiceFactory(
        IAgent<Exception> errorHandler,
        IAgent<AgentModel.Contract.LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepo)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _projectRepo = projectRepo;
    }

    public IOrchestrator Create(ResetServiceContext context)
    {
        return new ResetService(_errorHandler, _logAgent, _projectRepo, context);
    }
}
