/*
 * Restores a controller's task manager, then each of its tasks, when a project is reopened.
 * TaskManagerContext carries the identifiers and saved data for one task manager.
 * TaskManagerOrchestratorFactory closes over the shared collaborators and builds one
 * TaskManagerOrchestrator per context. The orchestrator runs as a saga: creating the task manager,
 * then resolving each deserialized task's component in the device target and starting one task
 * orchestrator per task. On completion or failure the parent orchestrator is told all tasks were
 * opened, and on failure the task manager is also marked unavailable.
 */
namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using BoundaryObjects;
using Domain.DeviceTarget;
using FunctionalProgramming;
using Messages.DeviceTargetRepository;
using MessageBus;
using ProjectTree.Messages.Events;
using JalmenexAlta.Messages.Commands;
using Properties;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using UniformResourceName;
using Domain.Project;
using Messages.OpenProjectSaga;

/// <summary>
/// Immutable value passed into each orchestrator. The constructor's uniqueId parameter becomes
/// TaskManagerUId, which serves both as the created component's id and as the owner id handed to
/// every task orchestrator.
/// </summary>
internal readonly struct TaskManagerContext
{
    public TaskManagerContext(
        Guid deviceUId,
        Guid uniqueId,
        string instanceName,
        FList<ConnectableComponent> connectableTasks,
        string deviceTargetUId,
        SingleFileName projectFileName)
    {
        DeviceUId = deviceUId;
        TaskManagerUId = uniqueId;
        InstanceName = instanceName;
        ConnectableTasks = connectableTasks;
        DeviceTargetUId = deviceTargetUId;
        ProjectFileName = projectFileName;
    }

    internal Guid DeviceUId { get; }

    internal Guid TaskManagerUId { get; }

    internal string InstanceName { get; }

    /// <summary>
    /// Must be non-empty for AddTaskManager to succeed; each entry is translated into the
    /// TaskManagerAddedEvent payload.
    /// </summary>
    internal FList<ConnectableComponent> ConnectableTasks { get; }

    /// <summary>
    /// String key used to load the device target and to report completion to the parent.
    /// </summary>
    public string DeviceTargetUId { get; }

    /// <summary>
    /// Project file whose path anchors the relative file names stored for each task.
    /// </summary>
    public SingleFileName ProjectFileName { get; }
}

internal partial class TaskManagerOrchestrator : Orchestrator
{
    private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepo;
    private readonly IFileSystemManager _fileSystemManager;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    /// <summary>
    /// One entry per saved task; its count sizes the shared trigger given to the task
    /// orchestrators.
    /// </summary>
    private readonly FList<DeserializedProjectComponentData> _deserializedTasks;
    private readonly TaskManagerContext _state;
    /// <summary>
    /// Receives AllTasksOpenedFromFile on both completion and failure.
    /// </summary>
    private readonly IAgent _parentOrchestrator;
    private readonly ITaskOrchestratorFactory _taskOrchestratorFactory;

    public TaskManagerOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<DeviceTarget> deviceTargetRepo,
        IFileSystemManager fileSystemManager,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        FList<DeserializedProjectComponentData> deserializedTasks,
        TaskManagerContext taskManagerState,
        IAgent parentOrchestrator,
        ITaskOrchestratorFactory taskOrchestratorFactory) : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _deviceTargetRepo = deviceTargetRepo;
        _fileSystemManager = fileSystemManager;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _deserializedTasks = deserializedTasks;
        _state = taskManagerState;
        _parentOrchestrator = parentOrchestrator;
        _taskOrchestratorFactory = taskOrchestratorFactory;

        // The task manager creation step is registered first, as a pivoting step, and task loading
        // second, as a repeatable step.
        AddPivotingStep(nameof(CreateTaskManager), this.CreateTaskManager);
        AddRepeatableStep(nameof(DeserializeTasks), this.DeserializeTasks);
    }

    /// <summary>
    /// The pivot: AddTaskManager publishes the task manager and asks the plug-in to create it, and
    /// the plug-in's reply moves the saga on. A task manager that cannot be added fails the saga.
    /// </summary>
    private Task CreateTaskManager() =>
        AddTaskManager().OnFailure(OnAddTaskManagerFailed);

    /// <summary>
    /// Each task orchestrator is started only after its component lookup resolves; a missing
    /// component makes GetComponent throw for that task instead of skipping it.
    /// </summary>
    private Task DeserializeTasks()
    {
        // A missing device target throws InvalidOperationException. With tasks present, one
        // trigger is built from the task count and shared by every task orchestrator. For example,
        // three saved tasks give a count-3 trigger shared by three orchestrators, each with a
        // fresh Guid and the task manager's id as owner. With zero tasks, the Where filter empties
        // the option and IfNone calls ContinueSaga directly, since no orchestrator would exist to
        // drive a trigger. The absolute-path resolver is built once per call and reused for all
        // tasks.
        return _deviceTargetRepo.Ask<Option<DeviceTarget>>(new LoadDeviceTargetByUniqueId(_state.DeviceTargetUId))
            .IfNone(() => throw new InvalidOperationException())
            .Select(deviceTarget => (deviceTarget, tasksCount: _deserializedTasks.Count()))
            .Where(static c => c.tasksCount > 0)
            .Select(
                c => (c, trigger: Trigger.CreateByCount(c.tasksCount, this.ContinueSaga)))
            .Select(c => (c, getAbsolutePath: GetAbsolutePath(_state.ProjectFileName)))
            .Select(static c => (trigger: c.c.trigger, getAbsolutePath: c.getAbsolutePath, deviceTarget: c.c.c.deviceTarget))
            .IfNone(this.ContinueSaga)
            .Tap(t =>
                _deserializedTasks
                    .ForEach(data => GetComponent(data, t.deviceTarget.UniqueId, t.getAbsolutePath)
                        .Then(tuple => _taskOrchestratorFactory.Create(tuple.component,
                                tuple.componentFileNames,
                                Guid.NewGuid(),
                                _state.TaskManagerUId,
                                t.deviceTarget.UniqueId,
                                t.trigger)
                            .Start())));
    }

    /// <summary>
    /// Success path: tells the parent orchestrator that this device's tasks are loaded.
    /// </summary>
    protected override Task OnSagaCompleted()
    {
        return _parentOrchestrator.Send(new AllTasksOpenedFromFile(_state.DeviceUId, _state.DeviceTargetUId));
    }

    /// <summary>
    /// Both messages are sent concurrently and awaited together: the same AllTasksOpenedFromFile
    /// the success path sends, plus a bus command marking the task manager component unavailable
    /// with the resource tooltip title and message.
    /// </summary>
    protected override Task OnSagaFailed()
    {
        return Task.WhenAll(
            _parentOrchestrator.Send(new AllTasksOpenedFromFile(_state.DeviceUId, _state.DeviceTargetUId)),
            _messageBus.Send(new MarkComponentAsUnavailableCommand(
                _state.TaskManagerUId,
                Resources.UnavailableComponentToolTipMessage,
                Resources.UnavailableComponentToolTipTitle)));
    }

    /// <summary>
    /// Finds the target component within the given device target and pairs it with the task's file
    /// names, made absolute. ComponentFileNames.ByCondition receives ExistFile as the test applied
    /// to those paths. If the component is missing, it throws InvalidOperationException whose
    /// message includes the TargetComponentId.
    /// </summary>
    private Task<(Component component, ComponentFileNames componentFileNames)> GetComponent(
        DeserializedProjectComponentData data,
        string deviceTargetUId,
        Func<string, string> getAbsolutePath) =>
        _deviceTargetRepo.Ask<Option<Component>>(new LoadComponentById(data.TargetComponentId, deviceTargetUId))
            .Match(
                component =>
                    (component: component,
                        componentFileNames: ComponentFileNames.ByCondition(
                            data.FileNames.Select(getAbsolutePath),
                            _fileSystemManager.ExistFile)),
                () =>
                    throw new InvalidOperationException(string.Format(Resources.TargetComponentNotFound, data.TargetComponentId)));

    /// <summary>
    /// Reads the project's path once and returns a resolver that combines it with each stored name.
    /// For example, a path of C:\Work and a name of Main.task give C:\Work\Main.task.
    /// </summary>
    private static Func<string, string> GetAbsolutePath(SingleFileName projectFileName) =>
        projectFileName.GetFilePath()
            .AsOption()
            .Map(path => new Func<string, string>(fileName => Path.Combine(path, fileName)))
            .Unwrap();

    /// <summary>
    /// Succeeds only when ConnectableTasks is non-empty; otherwise the Result carries an
    /// InvalidOperationException and neither message is sent. On success it publishes
    /// TaskManagerAddedEvent, then sends CreateComponentCommand, whose single-message reply channel
    /// continues the saga on a successful result and fails it otherwise. The saga therefore
    /// advances only once the component has been created.
    /// </summary>
    private Task<Result<Guid>> AddTaskManager()
    {
        var deviceUId = Prelude.Some(_state.DeviceUId);
        deviceUId = deviceUId.Where(uid => uid == _state.DeviceUId);

        // AsImmutableArray wraps the array built by ToArray without copying it; nothing else holds
        // that array. The create command uses an empty parent string and a single TargetComponent
        // with an empty name and no children.
        return deviceUId.Where(_ => !_state.ConnectableTasks.IsEmpty)
            .ToResult(() => new InvalidOperationException())
            .Tap(
                _ =>
                    _messageBus.Send(
                        new TaskManagerAddedEvent(
                            _state.TaskManagerUId,
                            _state.InstanceName,
                            ImmutableCollectionsMarshal.AsImmutableArray(
                                _state.ConnectableTasks
                                    .Select(Translator.To)
                                    .ToArray()),
                            TaskManagerComponent.PluginUrn, _state.DeviceUId)))
            .Tap(
                _ =>
                    _messageBus
                        .Send(
                            new CreateComponentCommand(
                                _returnAddress
                                    .CreateHeader<CreateComponentResult>(
                                        _returnAddress
                                            .CreateSingleMessageChannel<CreateComponentResult>(
                                                r => r.Handle((_, _, _) => this.ContinueSaga(),
                                                    _ => this.SagaFailure()))),
                                TaskManagerComponent.PluginUrn,
                                Resources.TaskManagerComponentInstanceName,
                                _state.TaskManagerUId,
                                string.Empty,
                                ImmutableList.Create(new TargetComponent(string.Empty, Array.Empty<TargetComponent>())))));
    }

    /// <summary>
    /// Every exception fails the saga the same way; the exception itself is not inspected here.
    /// </summary>
    private Task OnAddTaskManagerFailed(Exception exception)
    {
        return this.SagaFailure();
    }
}

/// <summary>
/// Captures the collaborators once in a closure, so Create needs only the per-manager inputs.
/// </summary>
internal class TaskManagerOrchestratorFactory : ITaskManagerOrchestratorFactory
{
    /// <summary>
    /// Delegate parameters are ordered tasks, context, parent, matching the constructor.
    /// </summary>
    private readonly Func<FList<DeserializedProjectComponentData>, TaskManagerContext, IAgent, TaskManagerOrchestrator>
        _create;

    public TaskManagerOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<DeviceTarget> deviceTargetRepo,
        IFileSystemManager fileSystemManager,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        ITaskOrchestratorFactory taskOrchestratorFactory)
    {
        _create = (deserializedTasks, taskManagerState, parentOrchestrator) => new TaskManagerOrchestrator(
            errorHandler,
            logAgent,
            deviceTargetRepo,
            fileSystemManager,
            messageBus,
            returnAddress,
            deserializedTasks,
            taskManagerState,
            parentOrchestrator,
            taskOrchestratorFactory);
    }

    /// <summary>
    /// The interface takes the parent before the context, while the delegate takes the context
    /// first, so the call swaps them back into place.
    /// </summary>
    public IOrchestrator Create(
        FList<DeserializedProjectComponentData> deserializedTasks,
        IAgent parentOrchestrator,
        TaskManagerContext taskManagerState) =>
        _create(deserializedTasks, taskManagerState, parentOrchestrator);
}
