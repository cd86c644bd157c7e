/*
 * Saves the project in two saga steps and answers the caller. The pivoting step asks the project
 * repository for a snapshot and passes it to the serializer agent, whose callback continues or
 * fails the saga. The repeatable step then publishes ProjectSavedEvent on the bus. Completion and
 * failure each send a SaveProjectResult on the context's channel and then complete the header.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Application.Messages.ProjectSerializer;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed class SaveProjectService : Orchestrator
{
    private readonly IReplyAgent _projectRepository;
    private readonly IAgent _serializer;
    private readonly IMessageBus _messageBus;
    private readonly SaveProjectContext _context;

    public SaveProjectService(
        IAgent<Exception> errorHandler,
        IAgent<AgentModel.Contract.LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer,
        IMessageBus messageBus,
        SaveProjectContext context) 
        : base(errorHandler, logAgent)
    {
        _projectRepository = projectRepository;
        _serializer = serializer;
        _messageBus = messageBus;
        _context = context;

        AddPivotingStep(nameof(SerializeProjectFile), SerializeProjectFile, default);
        AddRepeatableStep(nameof(NotifyAboutProjectSavedEvent), NotifyAboutProjectSavedEvent);
    }

    private Task SerializeProjectFile()
    {
        // Serialization runs inside the repository's snapshot callback. If the serializer fails,
        // the saga fails before the saved event is ever published; with no project (e.g. after a
        // reset) the repository has no snapshot to hand on, and the saga fails at once.
        return _projectRepository.Ask<Project>(LoadSingleProject.Instance)
            .Then(project => project is null
                ? SagaFailure()
                : _projectRepository.Send(new SerializeProject(
                    snapshot => _serializer.Send(new Serialize(
                        snapshot,
                        _ => ContinueSaga(),
                        SagaFailure)))));
    }

    private Task NotifyAboutProjectSavedEvent()
    {
        return _messageBus.Send(new ProjectSavedEvent())
            .Then(ContinueSaga);
    }

    protected override Task OnSagaCompleted()
    {
        // False marks success; the failure path sends true.
        return _context.ReturnChannel.Send(new SaveProjectResult(false))
            .Then(() => _context.Header.Complete());
    }

    protected override Task OnSagaFailed()
    {
        return _context.ReturnChannel.Send(new SaveProjectResult(true))
            .Then(() => _context.Header.Complete());
    }
}
