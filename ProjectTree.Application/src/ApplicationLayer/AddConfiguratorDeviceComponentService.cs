/*
 * Handles requests to add a configurator device. It loads the single project, picks a free
 * instance name from the requested template, and sends a create-device command to the
 * configuration editor with a one-shot reply channel. The reply comes back through
 * HandleAddNewDeviceResult, which updates the project in the repository, saves a snapshot, and
 * lets the registered domain handlers either announce the device or report the failure. The
 * requester's completion header is carried through every step and is completed on each path that
 * ends the request, whether it succeeds or fails.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.CommandResults;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Messages.Events;
using UniformResourceName;
using static FunctionalProgramming.Prelude;
using ProjectRepository = ProjectTree.Application.Messages.ProjectRepository;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed class AddConfiguratorDeviceComponentService : BaseAgent
{
    /// <summary>
    /// Handle and UpdateProject both expect this repository to hold a single loaded project, and
    /// both turn an absent project into an InvalidOperationException.
    /// </summary>
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IMessageBus _messageBus;
    private readonly IFileSystemManager _fileSystemManager;
    private readonly IGenerateProjectComponentUniqueNameService _generateUniqueNameService;
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent _serializer;
    
    /// <summary>
    /// The InjectAgent attribute makes the container supply the agent bound for
    /// InjectingAgentType.Serializer, not an arbitrary IAgent.
    /// </summary>
    public AddConfiguratorDeviceComponentService(IAgent<Exception> errorHandler, IRepositoryAgent<Domain.Project.Project> projectRepository, IMessageBus messageBus, IDomainHandlers domainHandlers, IFileSystemManager fileSystemManager, IGenerateProjectComponentUniqueNameService generateUniqueNameService, IReturnAddress returnAddress, [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer) : base(errorHandler)
    {
        _projectRepository = projectRepository;
        _messageBus = messageBus;
        _domainHandlers = domainHandlers;
        _errorHandler = errorHandler;
        _fileSystemManager = fileSystemManager;
        _generateUniqueNameService = generateUniqueNameService;
        _returnAddress = returnAddress;
        _serializer = serializer;
        
        // Only AddNewConfiguratorDevice is registered here, because the editor's reply arrives
        // through a return-address channel rather than a registered handler.
        RegisterHandler<AddNewConfiguratorDevice>(Handle);
    }

    /// <summary>
    /// The existing configurator instance names are passed to the name generator so the new name
    /// avoids them. A load or naming failure completes the header before the error is reported. On
    /// success the header stays open until the editor's reply has been processed.
    /// </summary>
    public Task Handle(AddNewConfiguratorDevice c) =>
        _projectRepository
            .Ask(ProjectRepository.LoadSingleProject.Instance)
            .AsOption<Domain.Project.Project>()
            .ToResult<Domain.Project.Project>(() => new InvalidOperationException())
            .Bind(project => 
                Ok(project.MetaData.FileName.GetFilePath()) 
                    .Select(projectFilePath => (projectFilePath, usingNames: project.FindConfiguratorDeviceInstanceNames()))
                    .SelectMany(
                        d => _generateUniqueNameService.GenerateByTemplateName(c.DeviceName, d.usingNames, 0),
                        (e, newInstanceName) => (e.projectFilePath, newInstanceName)))
            .Tap(tuple => _messageBus.Send(new AddNewDeviceCommand(
                    _returnAddress.CreateHeader<AddNewDeviceResult>(
                        _returnAddress.CreateSingleMessageChannel<AddNewDeviceResult>(
                            HandleAddNewDeviceResult(c.Header, tuple.newInstanceName))))
                {
                    // UpdateProject builds the component from the result's CorrelationId, so the
                    // component keeps this id only if the editor returns it unchanged.
                    Path = tuple.projectFilePath,
                    DeviceName = tuple.newInstanceName,
                    CorrelationId = c.DeviceComponentUId
                }))
            .MatchError(
                ex => Task.CompletedTask
                    .Then(() => c.Header.Complete())
                    .Then(() => _errorHandler.Send(ex)));

    /// <summary>
    /// Captures the original header and the generated name so the one-shot reply can be applied
    /// later. The two no-op callbacks leave outcome reporting to the domain handlers registered for
    /// this update.
    /// </summary>
    private Func<AddNewDeviceResult, Task> HandleAddNewDeviceResult(CompletionHeader header, string deviceName) =>
        result => _projectRepository.Send(new UpdateProject(
            UpdateProject(header, result.CorrelationId, deviceName, result.FileNames, result.DeviceUrn),
            _ => Task.CompletedTask,
            () => Task.CompletedTask,
            _domainHandlers
                .RegisterTransactionalHandler<ConfiguratorDeviceAdded>(HandleConfiguratorDeviceAdded(header))
                .AddTransactionalHandler(HandleInvalidConfiguratorDeviceAdded(header), _domainHandlers)));

    /// <summary>
    /// Passes the generated name as both name arguments of the component. It filters the editor's
    /// file names through ComponentFileNames.ByCondition with ExistFile as the condition. The
    /// project is saved only after the add command runs without throwing.
    /// </summary>
    private Func<Option<Domain.Project.Project>, Task> UpdateProject(CompletionHeader header, Guid correlationId, string deviceName, System.Collections.Immutable.ImmutableArray<string> fileNames, Urn deviceUrn) =>
        p => TryCatch(() => p.ThrowIfNone<System.InvalidOperationException>()
            .Tap(project => project.Execute(new AddConfiguratorDevice(
                new ConfiguratorDeviceComponent(
                    correlationId,
                    deviceName,
                    ComponentFileNames.ByCondition(fileNames.ToFList(), _fileSystemManager.ExistFile),
                    deviceUrn,
                    deviceName))))
            .Tap(SaveProject))
            .MatchError(ex =>
            {
                // The header is completed before the error is sent, so the requester is released
                // even if reporting the error fails.
                header.Complete();
                return _errorHandler.Send(ex);
            });

    /// <summary>
    /// The event is published first and the header is completed afterwards, so the requester sees
    /// completion only after the announcement.
    /// </summary>
    private Func<ConfiguratorDeviceAdded, Task> HandleConfiguratorDeviceAdded(CompletionHeader header) =>
        ev => _messageBus.Send(new ConfiguratorDeviceAddedEvent(
                ev.ConfiguratorDevice.UniqueId,
                ev.ConfiguratorDevice.InstanceName,
                ev.ConfiguratorDevice.DisplayName,
                ev.ConfiguratorDevice.Urn))
            .Then(() => header.Complete());

    private Func<InvalidConfiguratorDeviceAdded, Task> HandleInvalidConfiguratorDeviceAdded(CompletionHeader header) => ev =>
    {
        header.Complete();
        return _errorHandler.Send(ev.Error);
    };
    
    
    /// <summary>
    /// Serializes a snapshot rather than the live project. ProjectSavedEvent is published only when
    /// the serializer invokes the callback.
    /// </summary>
    private Task SaveProject(Domain.Project.Project project) =>
        _serializer.Send(new Messages.ProjectSerializer.Serialize(
            project.CreateSnapshot(), _ => _messageBus.Send(new ProjectSavedEvent()), null));
}
