/*
 * Saves the project on request. The repository hands a snapshot to the serializer, and the
 * serializer's completion callback sends a SaveProjectResult to the caller and a ProjectSavedEvent
 * on the bus at the same time.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using MessageBus;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Application.Messages.ProjectSerializer;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer;

/// <summary>
/// Представляет службу сохраняющую проект
/// </summary>
internal sealed class SaveProjectService : BaseAgent
{
    private readonly IReplyAgent _projectRepository;
    private readonly IAgent _serializer;
    private readonly IMessageBus _messageBus;

    public SaveProjectService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Domain.Project.Project> projectRepository, 
        [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer,
        IMessageBus messageBus)
        : base(errorHandler, logAgent)
    {
        _projectRepository = projectRepository;
        _serializer = serializer;
        _messageBus = messageBus;
        RegisterHandler<SaveProject>(Handle);
    }

    private async Task Handle(SaveProject command)
    {
        // The return channel may be null; then only the event is sent, and Task.CompletedTask
        // takes the reply's place so that WhenAll still gets two tasks.
        await _projectRepository.Send(new SerializeProject(snapshot =>
            _serializer.Send(new Serialize(snapshot, () => Task.WhenAll(command.ReturnChannel?.Send(new SaveProjectResult()).AsTask() ?? Task.CompletedTask, _messageBus.Send(new ProjectSavedEvent()))))));
        // The header is completed after the repository send is awaited, not inside the serializer
        // callback that sends the result and event.
        command.Header.Complete();
    }
}
