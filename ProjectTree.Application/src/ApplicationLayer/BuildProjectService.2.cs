/*
 * Handles a BuildProject message by loading the single stored project, building its components and
 * requesting a project revision for them. When the revision reply arrives, a BuildProjectCommand
 * is sent carrying that revision. The build reply then publishes ProjectBuildingCompletedEvent
 * and, outside debug mode, deletes the built project's directory. Cancellation watching starts
 * before this work and stops in Finally, where the incoming header is also completed. Exceptions,
 * including a missing project, are passed to the error handler.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.FileSystem;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectBuilding.Messages;
using ProjectBuilding.Messages.Commands;
using ProjectBuilding.Messages.CommandResults;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Messages.Events;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.Application.ApplicationLayer;

internal partial class BuildProjectService : BaseAgent
{
    private readonly IMessageBus _messageBus;
    private readonly IReplyAgent _projectRepo;
    /// <summary>
    /// Only IsDebug is read; in debug mode the build output directory is kept instead of being
    /// deleted.
    /// </summary>
    private readonly CommandLineArguments _commandLine;
    private readonly IAgent<FileSystemManagerMessage> _fileSystemManager;
    private readonly ICancellationAgent _cancellationAgent;
    /// <summary>
    /// Creates single-message reply channels and the headers that route each command's result back
    /// to its callback.
    /// </summary>
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent<Exception> _errorHandler;

    public BuildProjectService(
        IAgent<Exception> errorHandler, 
        IAgent<LogMessage> logAgent, 
        IMessageBus messageBus, 
        IRepositoryAgent<Project> projectRepo, 
        CommandLineArguments commandLine,
        IAgent<FileSystemManagerMessage> fileSystemManager,
        ICancellationAgent cancellationAgent,
        IReturnAddress returnAddress) : base(errorHandler, logAgent)
    {
        _messageBus = messageBus;
        // Stored as a reply agent because this class only asks it for the project, using
        // LoadSingleProject.
        _projectRepo = projectRepo;
        _commandLine = commandLine;
        _fileSystemManager = fileSystemManager;
        _cancellationAgent = cancellationAgent;
        _returnAddress = returnAddress;
        // Kept as a field because Handle also reports exceptions itself, through MatchError.
        _errorHandler = errorHandler;

        RegisterHandler<BuildProject>(Handle);
    }

    /// <summary>
    /// The two reply channels are chained. The revision callback captures the header of the build
    /// reply channel, so the build command is sent only after a revision comes back. If the
    /// revision result takes its second branch, only the completion event is published. The
    /// revision request uses ToProjectComponent, while the build uses ToBuildableProjectComponent.
    /// Only the head device target UID and version are sent.
    /// </summary>
    private Task Handle(BuildProject c)
        => TryCatch(() => Some(c)
                .Tap(_ => _cancellationAgent.StartWatching())
                .Tap(_ => _projectRepo.Ask<Project>(LoadSingleProject.Instance).AsOption()
                    .IfNone(() => throw new InvalidOperationException())
                    .Map(project => (
                        Project: project,
                        Components: project.Build(),
                        ReturnAddressHeader: _returnAddress.CreateHeader<BuildProjectResult>(_returnAddress.CreateSingleMessageChannel<BuildProjectResult>(
                            buildResult => Some(buildResult)
                                .Tap(_ => _messageBus.Send(ProjectBuildingCompletedEvent.Instance))
                                .If(_ => !_commandLine.IsDebug, 
                                    result => _fileSystemManager.Send(new DeleteDirectory(result.ProjectPath)))))))
                    .Map(tuple => (
                        tuple.Components,
                        ReturnAddressHeader: _returnAddress.CreateHeader<GenerateProjectRevisionResult>(_returnAddress.CreateSingleMessageChannel<GenerateProjectRevisionResult>(
                            result => result.Handle(revision =>
                                Some(Unit.Default)
                                    .Tap(_ => _messageBus.Send(new BuildProjectCommand(
                                        tuple.ReturnAddressHeader,
                                        tuple.Components.Select(Translator.ToBuildableProjectComponent).ToImmutableArray(),
                                        tuple.Project.UniqueId,
                                        tuple.Project.MetaData.DeviceTargetUIds.Head,
                                        tuple.Project.MetaData.DeviceTargetVersions.Head,
                                        tuple.Project.MetaData.FileName.Value,
                                        revision))),
                                () => _messageBus.Send(ProjectBuildingCompletedEvent.Instance))))))
                    .Tap(tuple => _messageBus.Send(new GenerateProjectRevisionCommand(
                        tuple.ReturnAddressHeader,
                        tuple.Components.Select(Translator.ToProjectComponent).ToImmutableArray())))))
            .Finally(() =>
            {
                // Runs once the revision command has been sent, not when the build ends; the end
                // of the build is signalled later through ProjectBuildingCompletedEvent.
                c.Header.Complete();
                return _cancellationAgent.StopWatching();
            })
            .MatchError(exception => _errorHandler.Send(exception));
}
