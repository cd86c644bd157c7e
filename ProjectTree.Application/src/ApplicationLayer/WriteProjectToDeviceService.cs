/*
 * Writes a project to a device through a chain of asynchronous messages. A WriteToDevice request
 * loads the single project and the target named by its first device target id, then asks for a
 * revision of the built components. When the revision arrives, a build command carrying it is
 * sent. A successful build result leads to a ReadFiles request whose ReadFilesResult reply comes
 * back to this agent, which forwards the file contents to the device. Cancellation watching starts
 * when a request begins, and completion events are sent on every path that ends the operation.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using DeviceCommunication.Messages.Commands;
using DeviceCommunication.Messages.CommandResults;
using MessageBus;
using OwenAlta.Messages.Commands;
using FunctionalProgramming;
using ProjectBuilding.Messages.Commands;
using ProjectBuilding.Messages.CommandResults;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.FileSystem;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using static FunctionalProgramming.Prelude;
using ProjectTree.Messages.Events;
using static ProjectTree.Application.Properties.Resources;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed class WriteProjectToDeviceService : BaseAgent
{
    private readonly IReplyAgent _projectRepo;
    private readonly IReplyAgent _deviceTargetRepo;
    private readonly IMessageBus _messageBus;
    private readonly IAgent<FileSystemManagerMessage> _fileSystemManager;
    private readonly CommandLineArguments _commandLine;
    /// <summary>
    /// Watching is started at the start of each WriteToDevice request and stopped in its Finally
    /// step and again when the device write result arrives.
    /// </summary>
    private readonly ICancellationAgent _cancellationAgent;
    /// <summary>
    /// Each header pairs a one-shot reply channel with the callback that handles that reply, which
    /// is how results are routed back into this service.
    /// </summary>
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent<Exception> _errorHandler;

    public WriteProjectToDeviceService(
        IRepositoryAgent<Project> projectRepo,
        IRepositoryAgent<DeviceTarget> deviceTargetRepo,
        IMessageBus messageBus,
        IAgent<Exception> errorHandler,
        IAgent<FileSystemManagerMessage> fileSystemManager,
        CommandLineArguments commandLine,
        ICancellationAgent cancellationAgent,
        IReturnAddress returnAddress) : base(errorHandler)
    {
        _projectRepo = projectRepo;
        _deviceTargetRepo = deviceTargetRepo;
        _messageBus = messageBus;
        _errorHandler = errorHandler;
        _fileSystemManager = fileSystemManager;
        _commandLine = commandLine;
        _cancellationAgent = cancellationAgent;
        _returnAddress = returnAddress;

        // ReadFilesResult reaches this agent because HandleBuildProjectResult passes Self as the
        // reply target of ReadFiles.
        RegisterHandler<WriteToDevice>(Handle);
        RegisterHandler<ReadFilesResult>(Handle);
    }

    /// <summary>
    /// Names and data arrays are both projected from msg.Files in the same order, so entry i of one
    /// pairs with entry i of the other; each fresh array is wrapped as an ImmutableArray and is
    /// held by nothing else.
    /// </summary>
    private async Task Handle(ReadFilesResult msg) =>
        await _messageBus.Send(new WriteProjectToDeviceCommand(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<WriteProjectToDeviceResult>(async result =>
            {
                // A cancelled write shows neither the success message nor an error, but still
                // reaches the completion step below.
                if (result.IsSuccessful())
                {
                    await _messageBus.Send(new ShowMessageViewCommand(ProjectSuccesfullyWrittenToDevice));
                }
                else if (result.Exception is not OperationCanceledException)
                {
                    // A failed result is assumed to carry its exception here.
                    await _errorHandler.Send(result.Exception!);
                }
                
                // Runs on both outcomes so listeners always learn that building and writing ended
                // and cancellation watching stops.
                await Task.WhenAll(_messageBus.Send(ProjectBuildingCompletedEvent.Instance),
                                   _messageBus.Send(ProjectToDeviceWritingCompletedEvent.Instance),
                                   _cancellationAgent.StopWatching());
            })),
            ImmutableCollectionsMarshal.AsImmutableArray(msg.Files.Select(item => item.FileName).ToArray()),
            ImmutableCollectionsMarshal.AsImmutableArray(msg.Files.Select(item => item.Data).ToArray())));

    /// <summary>
    /// A missing project or device target throws InvalidOperationException, which TryCatch turns
    /// into an error that MatchError hands to the error handler. Only the first entry of
    /// DeviceTargetUIds and DeviceTargetVersions is used. project.Build() is evaluated once and its
    /// output is used twice: as ToProjectComponent items for the revision request and as
    /// ToBuildableProjectComponent items for the build command. If the revision result is not
    /// successful, no build is sent; the completion events and the compilation error message are
    /// sent instead. Finally completes the request header and stops watching whether or not the
    /// chain succeeded.
    /// </summary>
    private Task Handle(WriteToDevice msg) =>
        TryCatch(async () => await _cancellationAgent.StartWatching()
            .Then(async () => await _projectRepo
                .Ask<Project>(LoadSingleProject.Instance)
                .Then(project => project ?? throw new InvalidOperationException())
                .Then(async project => await _deviceTargetRepo
                    .Ask<Option<DeviceTarget>>(new LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head))
                    .Then(target => target.GetOrElse(() => throw new InvalidOperationException()))
                    .Then(deviceTarget => (project, project.Build(), deviceTarget.ProjectWritingFileNames)))
                .Then(tuple => (tuple.Item2, returnAddress: _returnAddress
                        .CreateHeader(_returnAddress
                        .CreateSingleMessageChannel<GenerateProjectRevisionResult>
                            (async result => await result.Handle(async revision =>
                                await Some(_returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<BuildProjectResult>(buildResult =>
                                        HandleBuildProjectResult(buildResult, tuple.Item3.GetFileNames)))).Tap(async header =>
                                            await _messageBus.Send(new BuildProjectCommand(header, ImmutableCollectionsMarshal.AsImmutableArray(tuple.Item2.Select(Translator.ToBuildableProjectComponent)
                                                                                                              .ToArray()),
                                                                tuple.project.UniqueId,
                                                                tuple.project.MetaData.DeviceTargetUIds.Head,
                                                                tuple.project.MetaData.DeviceTargetVersions.Head,
                                                                tuple.project.MetaData.FileName.Value,
                                                                revision
                                                                )))
                                        , async () => await Some(Unit.Default)
                                            .Tap(async _ => await Task.WhenAll(_messageBus.Send(ProjectBuildingCompletedEvent.Instance),
                                                                                _messageBus.Send(ProjectToDeviceWritingCompletedEvent.Instance)))
                                            .Tap(async _ => await _messageBus.Send(new ShowMessageViewCommand(CannotWriteToDeviceDueCompilationError,
                                                                                                               MessageIcon.Error))))))))
                .Then(tuple => _messageBus.Send(new GenerateProjectRevisionCommand(tuple.returnAddress, ImmutableCollectionsMarshal.AsImmutableArray(tuple.Item1.Select(Translator.ToProjectComponent).ToArray()))))))
            .Finally(async () => { msg.Header.Complete(); await _cancellationAgent.StopWatching(); })
            .MatchError(exception => _errorHandler.Send(exception));

    /// <summary>
    /// The upload names are fetched lazily, only on success, and each is joined to the build output
    /// path, so path "out" and name "app.bin" give "out" plus the platform separator plus
    /// "app.bin". On failure the completion events are sent, and the compilation error message is
    /// shown only when the build was not cancelled. Afterwards, in either case, a DeleteDirectory
    /// for the build output path is sent, unless the command line requests debug mode, in which
    /// case the folder is kept.
    /// </summary>
    private Task HandleBuildProjectResult(BuildProjectResult buildResult, Func<ImmutableArray<string>> getFileNamesToUpload) =>
        Some(buildResult)
            .IfElse(result => result.IsSuccessful(),
            result => _fileSystemManager.Send(new ReadFiles(ImmutableCollectionsMarshal.AsImmutableArray(getFileNamesToUpload().Select(fn =>
                System.IO.Path.Combine(result.ProjectPath, fn)).ToArray()), Self)),
            result => Some(Unit.Default)
                .Tap(_ => Task.WhenAll(_messageBus.Send(ProjectBuildingCompletedEvent.Instance),
                                                 _messageBus.Send(ProjectToDeviceWritingCompletedEvent.Instance)))
                .If(_ => result.IsCancelled is false, _ => _messageBus.Send(new ShowMessageViewCommand(CannotWriteToDeviceDueCompilationError,
                                                                                                  MessageIcon.Error))))
            .Where(_ => _commandLine.IsDebug is false)
            .Tap(result => _fileSystemManager.Send(new DeleteDirectory(result.ProjectPath)))
            .Ignore();
}
