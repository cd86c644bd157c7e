/*
 * Resets the project store as a one-step saga and reports the outcome to the caller. The only step
 * sends a reset request to the project repository agent, whose callback either continues the saga
 * or fails it with the exception's message. Completion and failure both answer on the context's
 * return channel and then complete the header, so the caller hears back once on either path.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Application.ApplicationLayer;

internal class ResetService : Orchestrator
{
    private readonly IRepositoryAgent<Project> _projectRepo;
    private readonly ResetServiceContext _context;

    public ResetService(
        IAgent<Exception> errorHandler,
        IAgent<AgentModel.Contract.LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepo,
        ResetServiceContext context)
        : base(errorHandler, logAgent)
    {
        _projectRepo = projectRepo;
        _context = context;

        // Resetting is the pivoting step, and the saga has no other step to roll back to.
        AddPivotingStep(nameof(ResetProjectRepository), ResetProjectRepository, default!);
    }

    private Task ResetProjectRepository()
    {
        return _projectRepo.Send(new ResetRepository(result =>
            result.Match(
                _ => ContinueSaga(),
                ex => SagaFailure(ex.Message))));
    }

    protected override Task OnSagaCompleted()
    {
        // ResetResult carries false for success; the failure path below sends true.
        return _context.ReturnChannel.Send(new ResetResult(false))
            .Then(() => _context.Header.Complete());
    }

    protected override Task OnSagaFailed()
    {
        return _context.ReturnChannel.Send(new ResetResult(true))
            .Then(() => _context.Header.Complete());
    }
}
