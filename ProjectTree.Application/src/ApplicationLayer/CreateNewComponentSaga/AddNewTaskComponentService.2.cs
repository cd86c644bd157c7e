using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using JalmenexAlta.Messages.Commands;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Messages;
using ProjectTree.Messages.Events;
using UniformResourceName;
using UniformResourceName.Strict;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga
{
    /// <summary>
    /// Adds a cyclic task in two phases: the plugin layer creates it first, then the project tree
    /// records it, announces it, opens its editor and saves.
    /// </summary>
    internal class AddNewTaskComponentService : IAddNewTaskComponentService
    {
        private readonly IRepositoryAgent<Project> _projectRepo;
        private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepository;
        private readonly IMessageBus _messageBus;
        private readonly ICreatePortService _createPortService;
        private readonly IAgent _serializer;
        private readonly IReturnAddress _returnAddress;

        public AddNewTaskComponentService(
            IRepositoryAgent<Project> projectRepo,
            IRepositoryAgent<DeviceTarget> deviceTargetRepository,
            IMessageBus messageBus,
            [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer,
            ICreatePortService createPortService,
            IReturnAddress returnAddress)
        {
            _projectRepo = projectRepo;
            _deviceTargetRepository = deviceTargetRepository;
            _messageBus = messageBus;
            _serializer = serializer;
            _createPortService = createPortService;
            _returnAddress = returnAddress;
        }

        /// <summary>
        /// Runs inside a project update, so the task is added to the live project before the
        /// snapshot for saving is taken.
        /// </summary>
        private Task AddTaskToProject(
            Guid componentUId,
            ImmutableArray<string> fileNames,
            string targetComponentId,
            string instanceName,
            Guid parentComponentUId,
            Urn pluginUrn)
        {
            // A missing project, device target, target component or connector throws rather than
            // adding a partial task.
            return _projectRepo.Send(new UpdateProject(option => option
                .IfNone(() => throw new InvalidOperationException())
                .Map(project => _deviceTargetRepository
                    .Ask<DeviceTarget>(new LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head)).AsOption()
                    .IfNone(() => throw new InvalidOperationException())
                    .Tap(deviceTarget => Prelude.Some(deviceTarget
                            .FindComponentById(targetComponentId)
                            .GetOrElse(() => throw new InvalidOperationException()))
                        .Tap(targetComponent =>
                        {
                            // SingleOrDefault throws if the target component has more than one
                            // connector; with none it yields null, which becomes None and throws
                            // below.
                            targetComponent.Connectors.SingleOrDefault().AsOption()
                                .IfNone(() => throw new InvalidOperationException())
                                .Map(connector => Prelude.Some(ProgramLinkPort.From(_createPortService
                                        .CreateByConnector<Domain.Project.ProgramLink, Domain.Project.ProgramLink>(connector, deviceTarget)))
                                    .Map(port => new Domain.Project.TaskComponent(componentUId, port,
                                        new ComponentEditorInfo(pluginUrn, targetComponent.GetDisplayName()),
                                        instanceName, targetComponent.Id, ComponentFileNames.From(fileNames)))
                                    .Tap(taskComponent => project.Execute(new AddTask(taskComponent)))
                                    .Tap(taskComponent => Task.WhenAll(
                                        _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.TaskComponent(
                                            taskComponent.UniqueId, taskComponent.Name,
                                            taskComponent.Content.DisplayName,
                                            taskComponent.Content.PluginUrn,
                                            parentComponentUId,
                                            taskComponent.GetMaxConnectableComponentsCount().Match(i => (int?)i, () => null)))),
                                        _messageBus.Send(new OpenComponentEditorTabCommand(taskComponent.Content
                                            .PluginUrn, taskComponent.UniqueId))))
                                    .Tap(_ => _serializer.Send(
                                        new ProjectSerializer.Serialize(project.CreateSnapshot(),
                                            () => _messageBus.Send(new ProjectSavedEvent()))))
                                    .Ignore());
                        })))));
        }

        /// <summary>
        /// On a failed plugin result, announces that the component was not added and asks the
        /// plugin to remove it, so no half-created component stays behind.
        /// </summary>
        private Task HandleFailureResult(Guid componentUId, Urn pluginUrn)
        {
            return Task.WhenAll(
                _messageBus.Send(new ComponentNotAddedEvent(componentUId)),
                _messageBus.Send(new RemoveComponentCommand(componentUId, _returnAddress.CreateHeader(
                        _returnAddress.CreateSingleMessageChannel((RemoveComponentResult _) => Task.CompletedTask)),
                    pluginUrn)));

        }

        /// <summary>
        /// Entry point: the project tree is changed only after the plugin layer replies with
        /// success.
        /// </summary>
        public Task AddCyclicTask(Guid componentUId, ImmutableArray<string> fileNames, string targetComponentId,
            string instanceName, Guid parentComponentUId, Urn pluginUrn)
        {
            return _messageBus.Send(new AddChildComponentCommand(_returnAddress
                    .CreateHeader(_returnAddress.CreateSingleMessageChannel<AddChildComponentResult>(r =>
                        Prelude.Some(Unit.Default)
                            .Where(_ => r.IsFailure)
                            .Match(_ => HandleFailureResult(componentUId, pluginUrn),
                                () => _projectRepo.Send(new UpdateProject(option => option
                                    .IfNone(() => throw new InvalidOperationException())
                                    .Map(project => _deviceTargetRepository
                                        .Ask<DeviceTarget>(
                                            new LoadDeviceTargetByUniqueId(project.MetaData.DeviceTargetUIds.Head))
                                        .AsOption()
                                        .IfNone(() => throw new InvalidOperationException())
                                        .Tap(deviceTarget => AddTaskToProject(componentUId, fileNames, targetComponentId,
                                                instanceName, parentComponentUId, pluginUrn)
                                            .ContinueWith(t => t.Exception != null
                                                ? HandleFailureResult(componentUId, pluginUrn)
                                                : Task.CompletedTask)
                                            .Unwrap())))))))),
                    parentComponentUId,
                    new PluginsBridge.Messages.CyclicTaskComponent(componentUId, FList.CreateRange<PluginsBridge.Messages.ProgramLink>()),
                    TaskManagerComponent.PluginUrn
                )
            );
        }
    }
}
