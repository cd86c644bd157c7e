/*
 * Opens one task component from its files and adds it to the project as a saga of named steps. The
 * first step asks a plugin to open the files, and its reply stores the opened component and its
 * connection groups in mutable fields. Later steps read those fields: they add the component to
 * the task manager, add it with its program links to the project, and ask the plugin to verify it.
 * Each message reply either resumes the saga through ContinueSaga or stops it through SagaFailure.
 * On failure, the component is marked unavailable in the tree and the project is rolled back
 * through OnFailure.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using MessageBus;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Application.Properties;
using ProjectTree.Messages.Events;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using UniformResourceName;
using static FunctionalProgramming.Prelude;
using AddTask = ProjectTree.Application.Domain.Project.Commands.AddTask;
using AsyncUpdateProject = ProjectTree.Application.Messages.UpdateProject;
using TaskComponentInternal = ProjectTree.Application.Domain.Project.TaskComponent;
using UpdateProject = ProjectTree.Application.Messages.UpdateProject;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga
{
    internal partial class TaskOrchestrator : Orchestrator
    {
        private readonly IMessageBus _messageBus;
        private readonly IReturnAddress _returnAddress;
        /// <summary>
        /// Supplies the editor plugin name, the connector and the display name that are used when
        /// the component is opened, verified and added.
        /// </summary>
        private readonly Component _targetComponent;
        private readonly ComponentFileNames _fileNames;
        private readonly Guid _taskUId;
        private readonly Guid _taskManagerUId;
        /// <summary>
        /// Stays None until the open reply arrives, so every later Unwrap on it depends on the open
        /// step having succeeded first.
        /// </summary>
        private Option<ProjectComponent> _projectComponent;
        private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepo;
        /// <summary>
        /// Both the open step and the project update look up the device target by this key, so each
        /// of them gets its own fresh copy.
        /// </summary>
        private readonly string _deviceTargetUId;
        private readonly CompletionTrigger _trigger;
        private readonly IDomainHandlers _domainHandlers;
        private readonly IRepositoryAgent<Domain.Project.Project> _projectRepo;
        /// <summary>
        /// Filled from the open reply together with _projectComponent.
        /// </summary>
        private Option<ImmutableArray<string>> _targetConnectionGroups;
        private readonly ICreatePortService _createPortService;

        public TaskOrchestrator(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IMessageBus messageBus,
            IReturnAddress returnAddress,
            Component targetComponent,
            ComponentFileNames fileNames,
            Guid taskUId,
            Guid taskManagerUId,
            IRepositoryAgent<DeviceTarget> deviceTargetRepo,
            string deviceTargetUId,
            CompletionTrigger trigger,
            IDomainHandlers domainHandlers,
            IRepositoryAgent<Domain.Project.Project> projectRepo,
            ICreatePortService createPortService) : base(errorHandler, logAgent)
        {
            _messageBus = messageBus;
            _returnAddress = returnAddress;
            _targetComponent = targetComponent;
            _fileNames = fileNames;
            _taskUId = taskUId;
            _taskManagerUId = taskManagerUId;
            _deviceTargetRepo = deviceTargetRepo;
            _deviceTargetUId = deviceTargetUId;
            _trigger = trigger;
            _domainHandlers = domainHandlers;
            _projectRepo = projectRepo;
            _createPortService = createPortService;

            // The four steps are registered by name in this sequence, and the open step is the
            // pivoting one.
            AddPivotingStep(nameof(OpenTaskComponent), OpenTaskComponent);
            AddRepeatableStep(nameof(AddTaskToManager), AddTaskToManager);
            AddRepeatableStep(nameof(AddTaskToProject), AddTaskToProject);
            AddRepeatableStep(nameof(VerifyTaskComponent), VerifyTaskComponent);
        }

        private Task OpenTaskComponent()
        {
            // A missing device target throws InvalidOperationException before any event or command
            // is sent. The reply channel must exist before the command goes out, because the
            // command's header is built from it. On success the channel stores the component and
            // its connection groups and then resumes the saga. On failure it marks the returned
            // component UId unavailable and fails the saga.
            return _deviceTargetRepo.Ask<Option<DeviceTarget>>(new LoadDeviceTargetByUniqueId(_deviceTargetUId))
                .Then(target => target.GetOrElse(() => throw new InvalidOperationException()))
                .Peek(_ => _messageBus.Send(new ComponentOpeningStartedEvent(_taskUId, _taskManagerUId, _fileNames.ComponentName, Urn.FromNss(_targetComponent.EditorPluginName))))
                .Then(deviceTarget => Some(_returnAddress.CreateChannel<OpenComponentFromFileResult>(r => 
                    r.Handle((component, targetConnectionGroups) => Task.CompletedTask.Then(() => _projectComponent = component)
                                .Then(() => _targetConnectionGroups = targetConnectionGroups)
                                .Then(ContinueSaga),
                             componentUId => _messageBus.Send(new MarkComponentAsUnavailableCommand(componentUId, Resources.UnavailableComponentToolTipMessage, Resources.UnavailableComponentToolTipTitle)).Then(SagaFailure))))
                        .Tap(channel => _messageBus.Send(new OpenComponentFromFileCommand(_returnAddress.CreateHeader(channel), ImmutableCollectionsMarshal.AsImmutableArray(_fileNames.GetFileNames().ToArray()), Urn.FromNss(_targetComponent.EditorPluginName), _taskUId, Translator.ToDeviceTargetComponent(_targetComponent, deviceTarget))))
                );
        }

        private Task AddTaskToManager()
        {
            // The opened component becomes a child of the task manager in the plug-in; the reply
            // continues or fails the saga.
            return AddChildComponent(_returnAddress.CreateSingleMessageChannel<AddChildComponentResult>(HandleAddChildComponentResult));
        }

        private Task AddTaskToProject()
        {
            // The TaskAdded and ProgramLinkedToTask handlers are combined and sent along with the
            // update, so events raised while the project changes turn into bus events. Inside the
            // update, a missing project throws InvalidOperationException. The project is then
            // paired with a fresh device target load whose Option is unwrapped. The success
            // callback continues the saga, and the failure callback fails it.
            return Some(_domainHandlers.RegisterTransactionalHandler(HandleTaskAdded())
                .AddTransactionalHandler<ProgramLinkedToTask>(Handle, _domainHandlers))
                .Tap(handler =>
                      _projectRepo.Send(new ProjectTree.Application.Messages.UpdateProject(opt => opt.ThrowIfNone<InvalidOperationException>()
                          .Map(project => project.AsTask().Append(_deviceTargetRepo.Ask<Option<DeviceTarget>>(new LoadDeviceTargetByUniqueId(_deviceTargetUId))))
                          .Map(tpl => (Project: tpl.Item1, DeviceTarget: tpl.Item2.Unwrap()))
                          .Tap(tpl =>
                          {
                              // Only cyclic task components can be added; any other opened
                              // component type throws NotSupportedException inside the update.
                              if (_projectComponent.Unwrap() is not CyclicTaskComponent component)
                              {
                                  throw new NotSupportedException();
                              }

                              return AddNewCyclicTaskComponentToProject(component.UniqueId, _targetComponent, tpl.DeviceTarget, _fileNames, tpl.Project, component.ProgramLinks);
                          })
                          .Ignore(),
                          _ => ContinueSaga(),
                          () => SagaFailure(),
                          handler)));
        }

        private Task VerifyTaskComponent()
        {
            // The verify reply is not inspected: any VerifyComponentResult resumes the saga.
            return _messageBus.Send(new VerifyComponentCommand(_returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<VerifyComponentResult>(_ => ContinueSaga())), _taskUId, Urn.FromNss(_targetComponent.EditorPluginName)));
        }

        private Func<TaskAdded, Task> HandleTaskAdded()
        {
            // Turns the domain TaskAdded event into the bus-level ComponentOpenedEvent.
            return ev => _messageBus.Send(new ComponentOpenedEvent(ev.Task.To()));
        }

        private Task Handle(ProgramLinkedToTask ev)
        {
            // Forwards each program link's instance name and order, so a task with three links
            // raises three of these events.
            return _messageBus.Send(new ProgramLinkedToTaskEvent(ev.TaskComponentUId, ev.Link.ProgramInstanceName, ev.Link.Order, ev.TaskName));
        }

        private Task AddNewCyclicTaskComponentToProject(Guid uniqueId, Component targetComponent, DeviceTarget deviceTarget, ComponentFileNames fileNames, Domain.Project.Project project, FList<PluginsBridge.Messages.ProgramLink> programLinks)
        {
            // The port is built from the component's only connector. With no connector, the code
            // throws InvalidOperationException, and SingleOrDefault throws if there are several.
            // AddTask runs before LinkProgramsToTask because the links refer to the task's
            // UniqueId.
            return Some(new TaskComponentInternal(uniqueId, ProgramLinkPort.From(_createPortService.CreateByConnector<Domain.Project.ProgramLink, Domain.Project.ProgramLink>(targetComponent.Connectors.SingleOrDefault() ?? throw new InvalidOperationException(), deviceTarget)), new ComponentEditorInfo(Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()), fileNames.ComponentName, targetComponent.Id, fileNames))
                .Tap(task => project.Execute(new AddTask(task)))
                .Tap(task => project.Execute(new LinkProgramsToTask(task.UniqueId, programLinks.Select(Translator.From))))
                .Return()
                .Ignore();
        }

        protected override Task OnSagaCompleted()
        {
            // Tells the task manager that this task is done.
            return _trigger.Signal();
        }

        protected override Task OnSagaFailed()
        {
            // The unavailable mark uses _taskUId, unlike the open failure path, which marks the
            // UId returned by the plugin. The project rollback starts only after that send
            // completes; the task manager is told this task is done either way.
            return _messageBus.Send(new MarkComponentAsUnavailableCommand(_taskUId, Resources.UnavailableComponentToolTipMessage, Resources.UnavailableComponentToolTipTitle))
                .Then(() => _projectRepo.Send(new AsyncUpdateProject(project => project.Match(OnFailure, () => Task.CompletedTask), _ => Task.CompletedTask, () => Task.CompletedTask)))
                .Then(_trigger.Signal);
        }

        private Task OnFailure(Domain.Project.Project project)
        {
            // Takes the task back out of the project when AddTaskToProject put it there; a project
            // without it is left as it is.
            return project.FindComponentEditorInfo(_taskUId)
                .Bind(_ => project.CreateSnapshot().Device)
                .Tap(device => project.Execute(new RemoveTaskComponent(_taskUId, device.UniqueId)))
                .Ignore();
        }

        private Task HandleAddChildComponentResult(AddChildComponentResult r)
        {
            // Any failed result stops the saga; every other result lets it continue.
            return r.IsFailure ? SagaFailure() : ContinueSaga();
        }

        private Task AddChildComponent(IMessageChannel<AddChildComponentResult> channel)
        {
            // Sends the opened component as a child of the task manager identified by
            // _taskManagerUId, so it needs the open step to have stored a component.
            return _messageBus.Send(new AddChildComponentCommand(_returnAddress.CreateHeader(channel), _taskManagerUId, _projectComponent.Unwrap(), TaskManagerComponent.PluginUrn));
        }
    }

    /// <summary>
    /// Builds one orchestrator per task to open, giving every instance the same injected services.
    /// </summary>
    internal class TaskOrchestratorFactory : ITaskOrchestratorFactory
    {
        /// <summary>
        /// Captures the shared dependencies once, so each Create call only needs the values for
        /// that task.
        /// </summary>
        private readonly Func<Component, ComponentFileNames, Guid, Guid, string, CompletionTrigger, TaskOrchestrator> _create;


        public TaskOrchestratorFactory(
            IAgent<Exception> errorHandler, 
            IAgent<LogMessage> logAgent,
            IMessageBus messageBus,
            IReturnAddress returnAddress,
            IRepositoryAgent<DeviceTarget> deviceTargetRepo,
            IRepositoryAgent<Domain.Project.Project> projectRepo,
            IDomainHandlers domainHandlers,
            ICreatePortService createPortService)
        {
            _create = (targetComponent, fileNames, taskUId, taskManagerUId, deviceTargetUId, trigger) => new TaskOrchestrator(
                                                    errorHandler,
                                                    logAgent,
                                                    messageBus,
                                                    returnAddress,
                                                    targetComponent,
                                                    fileNames,
                                                    taskUId,
                                                    taskManagerUId,
                                                    deviceTargetRepo,
                                                    deviceTargetUId,
                                                    trigger,
                                                    domainHandlers,
                                                    projectRepo,
                                                    createPortService);
        }

        /// <summary>
        /// Every call returns a new TaskOrchestrator, because each one holds its own mutable state
        /// for the opened component.
        /// </summary>
        public IOrchestrator Create(Component targetComponent, ComponentFileNames fileNames, Guid taskUId, Guid taskManagerUId, string deviceTargetUId, CompletionTrigger trigger)
        {
            return _create(targetComponent, fileNames, taskUId, taskManagerUId, deviceTargetUId, trigger);
        }
    }
}
