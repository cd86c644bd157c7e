/*
 * Restores one configurator device while a project is being opened. The saga first sends
 * OpenDeviceFromFileCommand with the device's file paths and waits for a single reply carrying the
 * device and factory names. It then adds a ConfiguratorDeviceComponent to the project through the
 * repository. Domain events raised by that update announce the device on the bus. When the device
 * is reported invalid, it is also marked unavailable. One Guid made per instance links the
 * command's correlation id to the added component.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using ConfigurationEditor.Messages.CommandResults;
using ConfigurationEditor.Messages.Commands;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;
using ProjectTree.Application.Properties;
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AgentModel.Implementations;
using JalmenexAlta.Messages.Commands;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

internal class ConfiguratorDeviceOrchestrator : Orchestrator
{
	private readonly IAgent<Exception> _errorHandler;
    private readonly IReturnAddress _returnAddress;
    private readonly IMessageBus _messageBus;
    private readonly IRepositoryAgent<Project> _projectRepo;
    private readonly IDomainHandlers _domainHandlers;
	private readonly DeserializedConfiguratorDeviceData _device;
	private readonly CompletionTrigger _trigger;
	private readonly Guid _deviceUId;
	private readonly ComponentFileNames _fileNames;

	private Option<string> _deviceName;
	private Option<string> _factoryName;

	public ConfiguratorDeviceOrchestrator(
		IAgent<Exception> errorHandler,
		IAgent<LogMessage> logAgent,
        IReturnAddress returnAddress,
		IFileSystemManager fileSystemManager,
        IMessageBus messageBus,
        IRepositoryAgent<Project> projectRepo,
        IDomainHandlers domainHandlers,
		SingleFileName projectFileName,
		DeserializedConfiguratorDeviceData configuratorDevice,
		CompletionTrigger trigger)
		: base(errorHandler, logAgent)
	{
		_errorHandler = errorHandler;
		_returnAddress = returnAddress;
		_messageBus = messageBus;
        _projectRepo = projectRepo;
        _domainHandlers = domainHandlers;
        _device = configuratorDevice;
		_trigger = trigger;
		// Generated once per orchestrator, so repeating AddDeviceToProject reuses the same id and
		// it always matches the correlation id of the open command.
		_deviceUId = Guid.NewGuid();
		// Each stored file name is resolved against the project file's path, and ExistFile is the
		// condition given to ByCondition for each resolved path.
		_fileNames = ComponentFileNames.ByCondition(
			_device.FileNames.Select(GetAbsolutePath(projectFileName)),
			fileSystemManager.ExistFile);
		AddPivotingStep("OpenDeviceFromFile", OpenDeviceFromFile);
		AddRepeatableStep("AddDeviceToProject", AddDeviceToProject);
	}

	/// <summary>
	/// The reply channel accepts one OpenDeviceFromFileResult. Both names are stored before the
	/// reply is checked, even on failure. A failed reply then ends the saga through SagaFailure, so
	/// AddDeviceToProject only runs after a successful open.
	/// </summary>
	private Task OpenDeviceFromFile() =>
		_returnAddress.CreateHeader(
			_returnAddress.CreateSingleMessageChannel<OpenDeviceFromFileResult>(
				r =>
					Task.CompletedTask
						.Then(() => _deviceName = r.DeviceName)
						.Then(() => _factoryName = r.FactoryName)
						.Then(() => r.IsFailure ? SagaFailure() : ContinueSaga()))).Some()
			.Tap(header => _messageBus.Send(new OpenDeviceFromFileCommand(header)
			{
				CorrelationId = _deviceUId,
				FileNames = _fileNames.GetFileNames().ToArray().ToImmutableArray()
			}));

	/// <summary>
	/// A missing project throws InvalidOperationException. The names are unwrapped here, relying on
	/// OpenDeviceFromFile having set them. A successful update continues the saga and a failed one
	/// calls SagaFailure. The handlers registered for this transaction decide which event the added
	/// device produces on the bus.
	/// </summary>
	private Task AddDeviceToProject() =>
		_projectRepo.Send(
			new UpdateProject(
				project => project.ThrowIfNone<InvalidOperationException>()
                    .Tap(p => p.Execute(new AddConfiguratorDevice(new ConfiguratorDeviceComponent(
						_deviceUId,
						_deviceName.Unwrap(),
						_fileNames,
						_device.EditorUrn,
						_factoryName.Unwrap()))))
					.AsTask<Option<Project>>(),
				_ => ContinueSaga(),
				SagaFailure,
				_domainHandlers.RegisterTransactionalHandler<ConfiguratorDeviceAdded>(HandleConfiguratorDeviceAdded())
					.AddTransactionalHandler(HandleInvalidConfiguratorDeviceAdded(), _domainHandlers)));

	/// <summary>
	/// The device counts as handled on the shared trigger whether it opened or not, so one
	/// unreadable device does not hold up the open saga.
	/// </summary>
	protected override Task OnSagaCompleted() => _trigger.Signal();

	protected override Task OnSagaFailed() => _trigger.Signal();

    private Func<ConfiguratorDeviceAdded, Task> HandleConfiguratorDeviceAdded() =>
	    ev => _messageBus.Send(new ConfiguratorDeviceAddedEvent(
		    ev.ConfiguratorDevice.UniqueId,
		    ev.ConfiguratorDevice.InstanceName,
		    ev.ConfiguratorDevice.DisplayName,
		    ev.ConfiguratorDevice.Urn));

    /// <summary>
    /// An invalid device is still announced as added, so it appears in the tree. It is then marked
    /// unavailable with the resource tooltip title and message; the mark command is sent only after
    /// the added event.
    /// </summary>
    private Func<InvalidConfiguratorDeviceAdded, Task> HandleInvalidConfiguratorDeviceAdded() =>
	    ev => _messageBus.Send(new ConfiguratorDeviceAddedEvent(
				    ev.ConfiguratorDevice.UniqueId,
				    ev.ConfiguratorDevice.InstanceName,
				    ev.ConfiguratorDevice.DisplayName,
				    ev.ConfiguratorDevice.Urn))
			    .Then(() => _messageBus.Send(
				    new MarkComponentAsUnavailableCommand(
					    ev.ConfiguratorDevice.UniqueId,
					    Resources.UnavailableComponentToolTipMessage,
					    Resources.UnavailableComponentToolTipTitle)));

	/// <summary>
	/// Path.Combine joins the project path with each name, e.g. "C:\proj" and "dev.cfg" give
	/// "C:\proj\dev.cfg"; a rooted file name is returned unchanged.
	/// </summary>
	private static Func<string, string> GetAbsolutePath(SingleFileName projectFileName) =>
        projectFileName.GetFilePath().Some()
            .Map(path => Prelude.Fun<string, string>(fileName => Path.Combine(path, fileName)))
            .Unwrap();
}
