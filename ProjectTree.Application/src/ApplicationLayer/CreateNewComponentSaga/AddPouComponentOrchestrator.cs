/*
 * Runs a saga that adds one new program, function or function block to the loaded project. A
 * configure method picks the kind and registers four steps in a fixed order: resolve the template
 * component on the project's device target, add the new component, open its editor tab, then save.
 * The steps share state through two fields. The template found by the first step feeds the later
 * steps, and the snapshot taken right after the add is what gets saved. Completion or failure is
 * reported through the context's trigger.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AgentModel.Implementations.Saga;
using AgentModel.Contract;
using AgentModel;
using MessageBus;
using ProjectTree.Messages.Events;
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Domain.Project.Commands;
using UniformResourceName;
using JalmenexAlta.Messages.Commands;
using JalmenexAlta.Messages.CommandResults;
using ProjectTree.Application.Domain.Events;
using ProjectRepository = ProjectTree.Application.Messages.ProjectRepository;
using DeviceTargetRepository = ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectSerializer = ProjectTree.Application.Messages.ProjectSerializer;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga
{
    internal class AddPouComponentOrchestrator : Orchestrator
    {
        private readonly IRepositoryAgent<Project> _projectRepo;
        private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepository;
        private readonly IMessageBus _messageBus;
        private readonly IAgent _serializer;
        private readonly IDomainHandlers _domainHandlers;
        private readonly IAgent<IFortProxyMessage> _fortDispatcher;
        private readonly IReturnAddress _returnAddress;
        private readonly IAgent<Exception> _errorHandler;
        /// <summary>
        /// Per-request input: template id, new component's unique id, instance name, file names,
        /// device id and the trigger that is signalled at the end.
        /// </summary>
        private readonly AddPouComponentContext _context;

        /// <summary>
        /// Set only by LoadTargetComponent. The add step reads it through Tap, and
        /// OpenComponentEditor unwraps it, so both depend on a successful load running first.
        /// </summary>
        private Option<Component> _targetComponent;
        /// <summary>
        /// Set only inside the add step, after the command has run, so the serialize step writes a
        /// project state that includes the new component. SerializeProject unwraps it.
        /// </summary>
        private Option<ProjectSnapshot> _snapshot;

        public AddPouComponentOrchestrator(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IRepositoryAgent<Project> projectRepository,
            IRepositoryAgent<DeviceTarget> deviceTargetRepository,
            IMessageBus messageBus,
            [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer,
            IDomainHandlers domainHandlers,
            IAgent<IFortProxyMessage> fortDispatcher,
            AddPouComponentContext context,
            IReturnAddress returnAddress)
            : base(errorHandler, logAgent)
        {
            _errorHandler = errorHandler;
            _projectRepo = projectRepository;
            _deviceTargetRepository = deviceTargetRepository;
            _messageBus = messageBus;
            _serializer = serializer;
            _domainHandlers = domainHandlers;
            _fortDispatcher = fortDispatcher;
            _returnAddress = returnAddress;
            _context = context;
        }

        /// <summary>
        /// The three Configure methods differ only in the add step. The factory calls exactly one
        /// of them per instance before the saga runs.
        /// </summary>
        internal void ConfigureForProgram()
        {
            // The order is required: the load fills _targetComponent before the add, and the add
            // fills _snapshot before SerializeProject reads it.
            AddReadOnlyStep("LoadTargetComponent", LoadTargetComponent);
            AddPivotingStep("AddProgramToProject", AddProgram);
            AddRepeatableStep("OpenComponentEditor", OpenComponentEditor);
            AddRepeatableStep("SerializeProject", SerializeProject);
        }

        internal void ConfigureForFunction()
        {
            AddReadOnlyStep("LoadTargetComponent", LoadTargetComponent);
            AddPivotingStep("AddFunctionToProject", AddFunction);
            AddRepeatableStep("OpenComponentEditor", OpenComponentEditor);
            AddRepeatableStep("SerializeProject", SerializeProject);
        }

        internal void ConfigureForFunctionBlock()
        {
            AddReadOnlyStep("LoadTargetComponent", LoadTargetComponent);
            AddPivotingStep("AddFunctionBlockToProject", AddFunctionBlock);
            AddRepeatableStep("OpenComponentEditor", OpenComponentEditor);
            AddRepeatableStep("SerializeProject", SerializeProject);
        }

        /// <summary>
        /// Loads the single project, takes a device target id from its metadata, loads that target
        /// and finds the template component by the context's id. A missing target or component
        /// throws InvalidOperationException. TryCatch turns any exception into the error branch,
        /// which reports it to the error handler and then fails the saga. Success continues the
        /// saga.
        /// </summary>
        private Task LoadTargetComponent()
        {
            return Prelude.TryCatch(() =>
            {
                return _projectRepo
                    .Ask<Project>(ProjectRepository.LoadSingleProject.Instance)
                    .AsOption()
                    .Map(project =>
                        _deviceTargetRepository
                        .Ask<Option<DeviceTarget>>(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head))
                        .GetOrElse(() => throw new InvalidOperationException())
                        .Then(target => target.FindComponentById(_context.TargetComponentId).ThrowIfNone<InvalidOperationException>())
                        .Then(component => _targetComponent = component)
                    );
            })
            .Match(
                _ => ContinueSaga(),
                error => Task.CompletedTask
                             .Then(() => _errorHandler.Send(error!))
                             .Then(SagaFailure));
        }

        /// <summary>
        /// Registers handlers for ProgramAdded and ComponentStoragePathsChanged and hands them to
        /// the project update, so those domain events raised by the command become bus messages and
        /// source-folder updates. Inside the update, the project option is unwrapped. The
        /// AddProgram command is then built from the context and from the template's editor plugin
        /// name and display name, and the snapshot is taken after it runs. The repository calls
        /// ContinueSaga on success and SagaFailure on failure.
        /// </summary>
        private Task AddProgram()
        {
            var consumeProjectEvents = _domainHandlers
                .RegisterTransactionalHandler<ProgramAdded>(HandleProgramAdded())
                .AddTransactionalHandler(HandleComponentStoragePathsChanged(), _domainHandlers);

            return _projectRepo
                .Send(new UpdateProject(option => Task.CompletedTask
                    .Then(() => option.Unwrap())
                    .Peek(project =>
                        _targetComponent.Tap(component =>
                            project.Execute(new AddProgram(new ProgramComponent(
                                _context.NewComponentUId,
                                new ComponentEditorInfo(Urn.FromNss(component.EditorPluginName), component.GetDisplayName()),
                                _context.NewComponentInstanceName,
                                component.Id,
                                ComponentFileNames.From(_context.FileNames)
                            ))))
                    )
                    .Then(project => _snapshot = project.CreateSnapshot())
                    .Ignore(),
                    _ => ContinueSaga(),
                    SagaFailure,
                    consumeProjectEvents));
        }

        /// <summary>
        /// Same flow as AddProgram, but the command also receives the context's DeviceComponentUId,
        /// and FunctionAdded is the handled event.
        /// </summary>
        private Task AddFunction()
        {
            var consumeProjectEvents = _domainHandlers
                .RegisterTransactionalHandler<FunctionAdded>(HandleFunctionAdded())
                .AddTransactionalHandler(HandleComponentStoragePathsChanged(), _domainHandlers);

            return _projectRepo
                .Send(new UpdateProject(option => Task.CompletedTask
                    .Then(() => option.Unwrap())
                    .Peek(project =>
                        _targetComponent.Tap(component =>
                            project.Execute(new AddFunction(_context.DeviceComponentUId, new FunctionComponent(
                                _context.NewComponentUId,
                                new ComponentEditorInfo(Urn.FromNss(component.EditorPluginName), component.GetDisplayName()),
                                _context.NewComponentInstanceName,
                                component.Id,
                                ComponentFileNames.From(_context.FileNames)
                            ))))
                    )
                    .Then(project => _snapshot = project.CreateSnapshot())
                    .Ignore(),
                    _ => ContinueSaga(),
                    SagaFailure,
                    consumeProjectEvents));
        }

        /// <summary>
        /// Function-block variant of the same flow; like AddFunction it passes DeviceComponentUId.
        /// </summary>
        private Task AddFunctionBlock()
        {
            var consumeProjectEvents = _domainHandlers
                .RegisterTransactionalHandler<FunctionBlockAdded>(HandleFunctionBlockAdded())
                .AddTransactionalHandler(HandleComponentStoragePathsChanged(), _domainHandlers);

            return _projectRepo
                .Send(new UpdateProject(option => Task.CompletedTask
                    .Then(() => option.Unwrap())
                    .Peek(project =>
                        _targetComponent.Tap(component =>
                            project.Execute(new AddFunctionBlock(_context.DeviceComponentUId, new FunctionBlockComponent(
                                _context.NewComponentUId,
                                new ComponentEditorInfo(Urn.FromNss(component.EditorPluginName), component.GetDisplayName()),
                                _context.NewComponentInstanceName,
                                component.Id,
                                ComponentFileNames.From(_context.FileNames)
                            ))))
                    )
                    .Then(project => _snapshot = project.CreateSnapshot())
                    .Ignore(),
                    _ => ContinueSaga(),
                    SagaFailure,
                    consumeProjectEvents));
        }

        /// <summary>
        /// Sends the open-tab command with a one-shot reply channel. The saga advances only when
        /// the OpenComponentEditorTabResult arrives, and the reply's content is not inspected. The
        /// plugin URN comes from the template's editor plugin name, the same value recorded in the
        /// new component's editor info.
        /// </summary>
        private Task OpenComponentEditor()
        {
            return Prelude.Some(_returnAddress.CreateSingleMessageChannel<OpenComponentEditorTabResult>(_ =>
                ContinueSaga()))
                .Tap(returnChannel => _messageBus.Send(new OpenComponentEditorTabCommand(
                    returnChannel,
                    Urn.FromNss(_targetComponent.Unwrap().EditorPluginName),
                    _context.NewComponentUId)));
        }

        /// <summary>
        /// Sends the post-add snapshot to the serializer. Its success callback publishes
        /// ProjectSavedEvent and its failure callback does nothing, so the saga continues after
        /// Send completes either way.
        /// </summary>
        private Task SerializeProject()
        {
            return _serializer
                .Send(new ProjectSerializer.Serialize(
                    _snapshot.Unwrap(),
                    _ => _messageBus.Send(new ProjectSavedEvent()),
                    () => Task.CompletedTask))
                .Then(ContinueSaga);
        }

        /// <summary>
        /// Returns a handler that maps the domain event to the message-level FunctionComponent and
        /// publishes PouComponentAddedEvent. ToArray makes a fresh array, so wrapping it with
        /// AsImmutableArray without copying leaves no other reference that could change it.
        /// </summary>
        private Func<FunctionAdded, Task> HandleFunctionAdded()
        {
            return ev =>
            {
                var funcComponent = new ProjectTree.Messages.FunctionComponent(ev.UniqueId,
                    ev.FileNames.ComponentName,
                    ev.InstanceName,
                    ev.Content.DisplayName,
                    ev.Content.PluginUrn,
                    ImmutableCollectionsMarshal.AsImmutableArray(ev.FileNames.GetFileNames().ToArray()));
                return _messageBus.Send(new PouComponentAddedEvent(funcComponent));
            };
        }

        /// <summary>
        /// Same mapping for function blocks, publishing the same PouComponentAddedEvent.
        /// </summary>
        private Func<FunctionBlockAdded, Task> HandleFunctionBlockAdded()
        {
            return ev =>
            {
                var fbComponent = new ProjectTree.Messages.FunctionBlockComponent(ev.UniqueId,
                    ev.FileNames.ComponentName,
                    ev.InstanceName,
                    ev.Content.DisplayName,
                    ev.Content.PluginUrn,
                    ImmutableCollectionsMarshal.AsImmutableArray(ev.FileNames.GetFileNames().ToArray()));
                return _messageBus.Send(new PouComponentAddedEvent(fbComponent));
            };
        }

        /// <summary>
        /// Program variant: it reads its fields from ev.Program. After the added event, it
        /// publishes ProgramStateChangedEvent with ev.HasLinksFromTasks, and the second send waits
        /// for the first.
        /// </summary>
        private Func<ProgramAdded, Task> HandleProgramAdded()
        {
            return ev =>
            {
                var programComponent = new ProjectTree.Messages.ProgramComponent(ev.Program.UniqueId,
                    ev.Program.FileNames.ComponentName,
                    ev.Program.InstanceName,
                    ev.Program.EditorInfo.DisplayName,
                    ev.Program.EditorInfo.PluginUrn,
                    ImmutableCollectionsMarshal.AsImmutableArray(ev.Program.FileNames.GetFileNames().ToArray()));
                return _messageBus.Send(new PouComponentAddedEvent(programComponent))
                    .Then(() => _messageBus.Send(new ProgramStateChangedEvent(ev.Program.UniqueId, ev.HasLinksFromTasks)));
            };
        }

        /// <summary>
        /// Forwards the changed storage paths and project directory to the fort dispatcher as
        /// UpdateSourceDirectories. Both callbacks are no-ops, so the dispatcher's result never
        /// affects the saga.
        /// </summary>
        private Func<ComponentStoragePathsChanged, Task> HandleComponentStoragePathsChanged()
        {
            return (ev) =>
            {
                return _fortDispatcher.Send(
                    new UpdateSourceDirectories(ev.StoragePaths, ev.ProjectDirectoryPath, _ => Task.CompletedTask, () => Task.CompletedTask));
            };
        }

        /// <summary>
        /// Signals the context's trigger so whoever waits on the request learns the outcome;
        /// OnSagaFailed uses SignalError instead.
        /// </summary>
        protected override Task OnSagaCompleted()
        {
            return _context.Trigger.Signal();
        }

        protected override Task OnSagaFailed()
        {
            return _context.Trigger.SignalError();
        }
    }
}
