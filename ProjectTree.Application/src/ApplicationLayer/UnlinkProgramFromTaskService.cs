/*
 * Unlinks a program from a task component in two stages. The plugin that edits the task is found
 * through the project's editor info and asked over the message bus to unlink, and its one-shot
 * reply drives the change to the stored project. On a successful reply the repository runs an
 * update that removes the program link and publishes ProgramUnlinkedFromTaskEvent. Whatever the
 * reply, the task's editor tab is reopened.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Messages.Events;
using JalmenexAlta.Messages.Commands;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed class UnlinkProgramFromTaskService : BaseAgent
{
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent<Exception> _errorHandler;
    
    public UnlinkProgramFromTaskService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IMessageBus messageBus,
        IReturnAddress returnAddress, 
        IRepositoryAgent<Domain.Project.Project> projectRepository) : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _projectRepository = projectRepository;

        RegisterHandler<Messages.UnlinkProgramFromTask>(Handle);
    }

    /// <summary>
    /// The reply callback runs the project update and the tab-opening command together via
    /// Task.WhenAll; a failed result leaves the project unchanged but still reopens the tab.
    /// </summary>
    private Task Handle(Messages.UnlinkProgramFromTask c)
    {
        // A missing project, or missing editor info for the task, throws InvalidOperationException
        // before anything is sent to the plugin.
        return _projectRepository.Ask(LoadSingleProject.Instance).AsOption().OrElse(() => throw new InvalidOperationException())
            .Bind(project => project.FindComponentEditorInfo(c.TaskComponentUId))
            .OrElse(() => throw new InvalidOperationException())
            .Tap(async info => await _messageBus.Send(new UnlinkProgramFromTaskCommand(_returnAddress.CreateHeader(
                _returnAddress.CreateSingleMessageChannel<UnlinkProgramFromTaskResult>(r =>
                    Task.WhenAll(
                        Some(r).Where(_ => !r.IsFailure).Tap(
                            async _ => await _projectRepository.Send(new UpdateProject(project =>
                                project.Match(p => Unlink(p, c.TaskComponentUId, c.ProgramName, c.ProgramExecutionOrder),
                                    () => throw new InvalidOperationException())))),
                        _messageBus.Send(new OpenComponentEditorTabCommand(info.PluginUrn, c.TaskComponentUId))))), c.TaskComponentUId,
                c.ProgramExecutionOrder,
                info.PluginUrn, c.ProgramName)))
            .Ignore();
    }

    private Task Unlink(Domain.Project.Project project, Guid taskComponentUId, string programName, int programExecutionOrder)
    {
        // A null project throws InvalidOperationException before any domain command runs.
        if (project == null) throw new InvalidOperationException();

        // The link to remove is built from both the program name and its execution order.
        var programLink = new ProgramLink(programName, programExecutionOrder);
        project.Execute(new Domain.Project.Commands.UnlinkProgramFromTask(taskComponentUId, programLink));
        // The event is published only after the domain command returns, so a command that throws
        // publishes nothing.
        return _messageBus.Send(new ProgramUnlinkedFromTaskEvent(taskComponentUId, programName, programExecutionOrder));
    }
}
