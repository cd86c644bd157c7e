/*
 * Holds the one project the module has open. Every change runs in the repository's turn: the
 * command's change is applied, then the events the project recorded go through the command's
 * handler chain, whose transactional handlers are part of the change. If the change or a
 * transactional handler throws, the project is put back as it was before the command (rebuilt from
 * a snapshot taken first) and the command's failure callback runs; otherwise its success callback.
 * CreateProject stores a new project and raises ProjectCreated ahead of the events the project
 * recorded while it was built. SerializeProject hands a snapshot of the project to the callback,
 * ResetRepository drops the project. LoadSingleProject answers the project (null when there is
 * none) and LoadMetaData its metadata.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using static FunctionalProgramming.Prelude;
using Project = ProjectTree.Application.Domain.Project.Project;

namespace ProjectTree.DAL;

internal sealed class ProjectRepository : BaseRepositoryAgent<Project>
{
    private readonly IAgent<LogMessage> _logAgent;
    private Option<Project> _project;

    public ProjectRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
        : base(errorHandler, logAgent)
    {
        _logAgent = logAgent;
        RegisterHandler<CreateProject>(Handle);
        RegisterHandler<UpdateProject>(Handle);
        RegisterHandler<SerializeProject>(Handle);
        RegisterHandler<ResetRepository>(Handle);
        RegisterQueryHandler<LoadSingleProject, Project>(_ => Task.FromResult(_project));
        RegisterQueryHandler<LoadMetaData, MetaData>(_ => Task.FromResult(_project.Map(project => project.MetaData)));
    }

    /// <summary>
    /// The project is stored before its events go through the chain, so the handlers they start
    /// already find it here.
    /// </summary>
    private Task Handle(CreateProject command) =>
        Change(
            () =>
            {
                _project = command.Project;
                return command.Handler.AsOption().Match(
                    handler => handler.Handle([Created(command.Project), .. command.Project.TakeRecordedEvents()]),
                    () => Discard(command.Project));
            },
            command.OnSuccess,
            command.OnFailure);

    /// <summary>
    /// The events are taken from the project even when the command brings no handler, so they
    /// don't reach the handlers of a later command.
    /// </summary>
    private Task Handle(UpdateProject command) =>
        Change(
            () => command.Update(_project)
                .Then(() => _project.Match(
                    project => command.Handler.Match(
                        handler => handler.SendAllRecordedEvents(project),
                        () => Discard(project)),
                    () => Task.CompletedTask)),
            command.OnSuccess,
            command.OnFailure);

    private Task Handle(SerializeProject command) =>
        _project
            .Map(project => project.CreateSnapshot())
            .Match(command.Serialize, () => throw new InvalidOperationException("There is no project to serialize."));

    private Task Handle(ResetRepository command)
    {
        _project = None;
        return command.OnExecuted(Ok(Unit.Default));
    }

    /// <summary>
    /// Runs the change against a snapshot of the project taken first. A failure is logged, the
    /// project is rebuilt from the snapshot (or dropped when there was none), and onFailure runs.
    /// </summary>
    private Task Change(Func<Task> change, Func<Unit, Task> onSuccess, Func<Task> onFailure)
    {
        var before = _project.Map(project => project.CreateSnapshot());
        return TryCatch(change)
            .Then(result => result.Match(
                _ => onSuccess(Unit.Default),
                error => _logAgent.Send(new LogMessage($"{nameof(ProjectRepository)}: the change was not made", error))
                    .Then(() => Restore(before))
                    .Then(onFailure)));
    }

    private void Restore(Option<ProjectSnapshot> snapshot)
    {
        _project = snapshot.Map(before => new Project(before));
    }

    private static ProjectCreated Created(Project project) =>
        new(project.UniqueId, project.MetaData.FileName, project.MetaData.DeviceTargetUIds.FirstOrDefault());

    private static Task Discard(Project project)
    {
        project.TakeRecordedEvents();
        return Task.CompletedTask;
    }
}
