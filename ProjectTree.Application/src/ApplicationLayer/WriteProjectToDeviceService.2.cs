/*
 * Writes the loaded project to its device as a chain of asynchronous message round trips. A
 * WriteToDevice request loads the single project and its first device target, builds the project
 * in memory and asks for a revision. The revision reply sends a BuildProjectCommand, and a
 * successful build reply sends a ReadFiles request whose answer comes back to this agent. That
 * answer's file names and contents go out in a WriteProjectToDeviceCommand. Each step's
 * continuation is a one-shot reply channel from the return address, and each reply path that ends
 * the chain sends both the building and the writing completion events.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using DeviceCommunication.Messages.CommandResults;
using DeviceCommunication.Messages.Commands;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using JalmenexAlta.Messages.Commands;
using ProjectBuilding.Messages;
using ProjectBuilding.Messages.Commands;
using ProjectBuilding.Messages.CommandResults;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Application.Messages.FileSystem;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Application.Properties;
using ProjectTree.Messages.Events;
using Resources = ProjectTree.Application.Properties.Resources;

namespace ProjectTree.Application.ApplicationLayer;

/// <summary>
/// Agent with two registered handlers: one starts the pipeline, the other resumes it once the built
/// files have been read.
/// </summary>
internal sealed class
    WriteProjectToDeviceService : BaseAgent /* :: ProjectRepository + DeviceTargerRepository -> WriteProjectToDeviceService */
{
    /// <summary>
    /// Asked with LoadSingleProject; an empty answer aborts the request with an
    /// InvalidOperationException.
    /// </summary>
    private readonly IReplyAgent _projectRepo;
    /// <summary>
    /// Asked by the project's first device-target id; the target found supplies the names of the
    /// output files to upload.
    /// </summary>
    private readonly IReplyAgent _deviceTargetRepo;
    private readonly IMessageBus _messageBus;
    private readonly IAgent<FileSystemManagerMessage> _fileSystemManager;
    /// <summary>
    /// Only IsDebug is read: in debug runs the build output directory is not deleted.
    /// </summary>
    private readonly CommandLineArguments _commandLine;
    /// <summary>
    /// Watching starts when a write request begins. It is stopped in that request's Finally and
    /// again when the device write replies.
    /// </summary>
    private readonly ICancellationAgent _cancellationAgent;
    /// <summary>
    /// Creates the single-message reply channels and headers that carry each step's continuation.
    /// </summary>
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent<Exception> _errorHandler;

    public WriteProjectToDeviceService(IRepositoryAgent<Project> projectRepo,
        IRepositoryAgent<DeviceTarget> deviceTargetRepo,
        IMessageBus messageBus,
        IAgent<Exception> errorHandler,
        IAgent<FileSystemManagerMessage> fileSystemManager,
        CommandLineArguments commandLine,
        ICancellationAgent cancellationAgent,
        IReturnAddress returnAddress)
        : base(errorHandler)
    {
        _projectRepo = projectRepo;
        _deviceTargetRepo = deviceTargetRepo;
        _messageBus = messageBus;
        _errorHandler = errorHandler;
        _fileSystemManager = fileSystemManager;
        _commandLine = commandLine;
        _cancellationAgent = cancellationAgent;
        _returnAddress = returnAddress;

        // ReadFilesResult reaches this agent because HandleBuildProjectResult names Self as the
        // reply target of ReadFiles.
        RegisterHandler<WriteToDevice>(Handle);
        RegisterHandler<ReadFilesResult>(Handle);
    }

    private async Task Handle(ReadFilesResult msg)
    {
        // One-shot continuation for the device write. Success shows a message, a cancellation is
        // not reported, and any other exception goes to the error handler.
        var header = _returnAddress.CreateHeader<WriteProjectToDeviceResult>(
            _returnAddress.CreateSingleMessageChannel<WriteProjectToDeviceResult>(
                async result =>
                {
                    if (result.IsSuccessful())
                        await _messageBus.Send(new ShowMessageViewCommand(Resources.ProjectSuccesfullyWrittenToDevice));
                    else if (result.Exception is not OperationCanceledException)
                    {
                        await _errorHandler.Send(result.Exception);
                    }

                    // Runs on success and failure alike, ending the building phase, the writing
                    // phase and the cancellation watch.
                    await Task.WhenAll(
                        _messageBus.Send(ProjectBuildingCompletedEvent.Instance),
                        _messageBus.Send(ProjectToDeviceWritingCompletedEvent.Instance),
                        _cancellationAgent.StopWatching());
                }));

        // Names and data are both taken from msg.Files in the same order, so index i of the two
        // arrays describes the same file.
        var fileNames = new List<string>();
        foreach (var item in msg.Files.Select(item => item.FileName))
        {
            fileNames.Add(item);
        }

        // AsImmutableArray wraps the array without copying. ToArray yields a fresh array that
        // nothing else references, so the wrapper cannot change afterwards.
        var fileNamesArray = ImmutableCollectionsMarshal.AsImmutableArray(fileNames.ToArray());

        var data = new List<ReadOnlyMemory<byte>>();
        foreach (var item in msg.Files.Select(item => item.Data))
        {
            data.Add(item);
        }

        var dataArray = ImmutableCollectionsMarshal.AsImmutableArray(data.ToArray());

        await _messageBus.Send(new WriteProjectToDeviceCommand(header,
            fileNamesArray,
            dataArray));
    }

    /// <summary>
    /// Any exception thrown in the synchronous chain, including the InvalidOperationException for a
    /// missing project or device target, is caught by TryCatch and passed to the error handler by
    /// MatchError.
    /// </summary>
    private Task Handle(WriteToDevice msg) =>
        Prelude.TryCatch(() =>
                Prelude.Some(Unit.Default)
                    .Tap(_ => _cancellationAgent.StartWatching())
                    .Tap(_ => _projectRepo.Ask<Project>(LoadSingleProject.Instance)
                        .AsOption()
                        .IfNone(() => throw new InvalidOperationException())
                        .Bind(project => _deviceTargetRepo
                            .Ask<DeviceTarget>(new LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head))
                            .AsOption()
                            .IfNone(() => throw new InvalidOperationException())
                            .Map(deviceTarget => (
                                Project: project,
                                BuildedProject: project.Build(),
                                ProjectWritingFileNames: deviceTarget.ProjectWritingFileNames)))
                        .Map(tuple => (
                            BuildedProject: tuple.BuildedProject,
                            ReturnAddressHeader: _returnAddress
                                .CreateHeader<GenerateProjectRevisionResult>(
                                    _returnAddress.CreateSingleMessageChannel<GenerateProjectRevisionResult>(
                                        result => result.Handle(revision =>
                                                Prelude.Some(
                                                        _returnAddress.CreateHeader<BuildProjectResult>(
                                                            _returnAddress
                                                                .CreateSingleMessageChannel<BuildProjectResult>(
                                                                    buildResult => HandleBuildProjectResult(
                                                                        buildResult,
                                                                        tuple.ProjectWritingFileNames
                                                                            .GetFileNames))
                                                        ))
                                                    .Tap(header =>
                                                    {
                                                        // Runs only when the revision reply holds a
                                                        // revision. Built components are translated and sent
                                                        // with the project's id, first device-target id and
                                                        // version, file name and the revision. The build
                                                        // reply then goes to HandleBuildProjectResult with
                                                        // the target's file-name getter. A reply without a
                                                        // revision instead ends both phases and shows the
                                                        // compilation error.
                                                        var buildableComponents = new List<BuildableProjectComponent>();
                                                        foreach (var item in tuple.BuildedProject.Select(Translator
                                                                     .ToBuildableProjectComponent))
                                                        {
                                                            buildableComponents.Add(item);
                                                        }

                                                        // The header created above routes the
                                                        // BuildProjectResult to HandleBuildProjectResult.
                                                        return _messageBus.Send(new BuildProjectCommand(header,
                                                            ImmutableCollectionsMarshal.AsImmutableArray(
                                                                buildableComponents.ToArray()),
                                                            tuple.Project.UniqueId,
                                                            tuple.Project.MetaData.DeviceTargetUIds.Head,
                                                            tuple.Project.MetaData.DeviceTargetVersions.Head,
                                                            tuple.Project.MetaData.FileName.Value,
                                                            revision));
                                                    }),
                                            () => Prelude.Some(Unit.Default)
                                                .Tap(_ => Task.WhenAll(
                                                    _messageBus.Send(ProjectBuildingCompletedEvent.Instance),
                                                    _messageBus.Send(ProjectToDeviceWritingCompletedEvent.Instance)))
                                                .Tap(_ => _messageBus.Send(new ShowMessageViewCommand(
                                                    Resources.CannotWriteToDeviceDueCompilationError,
                                                    MessageIcon.Error))))))))
                        .Tap(tuple =>
                        {
                            // Sent last: the reply header built above already captures the built
                            // project and the file-name getter, so the revision reply resumes the
                            // chain from there.
                            var components = new List<ProjectComponent>();
                            foreach (var item in tuple.BuildedProject
                                         .Select(Translator.ToProjectComponent))
                            {
                                components.Add(item);
                            }

                            return _messageBus.Send(new GenerateProjectRevisionCommand(
                                tuple.ReturnAddressHeader,
                                ImmutableCollectionsMarshal.AsImmutableArray(components.ToArray())));
                        })))
            .Finally(() =>
            {
                // Finally runs whether the chain completed or threw, so the incoming request's
                // header is completed on both outcomes.
                msg.Header.Complete();
                return _cancellationAgent.StopWatching();
            })
            .MatchError(exception => _errorHandler.Send(exception));

    /// <summary>
    /// On a successful build the target's file names are joined to the build's ProjectPath and read
    /// back. On a failed build both phases end, and the compilation error is shown unless the build
    /// was cancelled. For either outcome, outside debug runs, a DeleteDirectory request for
    /// ProjectPath is then sent.
    /// </summary>
    private Task HandleBuildProjectResult(BuildProjectResult buildResult,
        Func<ImmutableArray<string>> getFileNamesToUpload) =>
        Prelude.Some(buildResult).IfElse(result => result.IsSuccessful(), result =>
        {
            var fileNames = new List<string>();
            foreach (var item in getFileNamesToUpload())
            {
                // For example, a ProjectPath of build and a file name of main.bin give build
                // joined to main.bin by the platform's directory separator.
                fileNames.Add(Path.Combine(result.ProjectPath, item));
            }

            // Self makes the file system manager answer to this agent's ReadFilesResult handler,
            // which continues the write.
            return _fileSystemManager.Send(new ReadFiles(ImmutableCollectionsMarshal.AsImmutableArray(fileNames.ToArray()), Self));
        }, result => Prelude.Some(Unit.Default)
            .Tap(_ => Task.WhenAll(
                _messageBus.Send(ProjectBuildingCompletedEvent.Instance),
                _messageBus.Send(ProjectToDeviceWritingCompletedEvent.Instance)))
            .If(_ => !result.IsCancelled, _ => _messageBus.Send(new ShowMessageViewCommand(
                Resources.CannotWriteToDeviceDueCompilationError,
                MessageIcon.Error)))).Where(_ => !_commandLine.IsDebug).Tap(result =>
            _fileSystemManager.Send(new DeleteDirectory(result.ProjectPath))).Ignore();
}
