/*
 * Opens the saved tasks of a project once a task manager has been added to the device. The
 * delegate returned by Handle checks the event, announces the task manager and creates its
 * component. It then loads the device target and asks the editor plugins to open each deserialized
 * task from its files. Each opened task is added under the task manager, recorded in the project
 * aggregate through UpdateProject and verified once the project is stored; transactional handlers
 * turn the domain events raised by that update into bus events. A count-based trigger sends
 * AllTasksOpenedFromFile to the orchestrator, and errors send ProjectOpeningFailed.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Application.Messages.OpenProjectSaga;
using ProjectTree.Application.Properties;
using ProjectTree.Messages.Events;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga
{
    using Agent = global::AgentModel.Contract.IAgent;
    using CommandErrorHandler = IAgent<Exception>;
    using LogAgent = IAgent<LogMessage>;

    using Component = Domain.DeviceTarget.Component;
    using DeviceTarget = Domain.DeviceTarget.DeviceTarget;
    using Project = Domain.Project.Project;
    using TaskComponent = Domain.Project.TaskComponent;

    using DeserializedProjectComponents = FList<BoundaryObjects.DeserializedProjectComponentData>;
    
    /// <summary>
    /// Services come in through the primary constructor and the class keeps no other state, so the
    /// data for one project opening lives only in the closures that Handle builds.
    /// </summary>
    class TaskManagerAddedEventHandler(
        CommandErrorHandler errorHandler,
        LogAgent logAgent,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        IRepositoryAgent<DeviceTarget> deviceTargetRepo,
        IFileSystemManager fileSystemManager,
        IRepositoryAgent<Project> projectRepo,
        ICreatePortService createPortService,
        IDomainHandlers domainHandlers) : ITaskManagerAddedEventHandler
    {
        /// <summary>
        /// The arguments describe one opening: the saved tasks, the device target to load, the
        /// project file whose folder resolves relative task file names, the device the event must
        /// match, and the orchestrator that receives completion or failure. The returned delegate
        /// handles a single TaskManagerAdded event.
        /// </summary>
        public Func<TaskManagerAdded, Task> Handle(DeserializedProjectComponents deserializedTasks,
            string deviceTargetUId,
            SingleFileName projectFileName, 
            Guid deviceUId,
            Agent orchestrator)
        {
            return async ev =>
            {
                // The chain throws InvalidOperationException when the event's device differs from
                // deviceUId or it offers no connectable tasks, and the error path ends in
                // TapError, which reports ProjectOpeningFailed. The CreateComponentCommand reply
                // ignores success and marks the returned component unavailable on failure. The
                // event's UniqueId is the parent for every task opened later.
                await Prelude.Some(ev.DeviceUId)
                    .Where(uid => uid == deviceUId)
                    .Map(_ => ev.ConnectableTasks)
                    .Where(connectable => !connectable.IsEmpty)
                    .IfNone(() => throw new InvalidOperationException())
                    .Tap(c => messageBus.Send(new TaskManagerAddedEvent(ev.UniqueId,
                        ev.InstanceName,
                        [.. ev.ConnectableTasks.Select(Translator.To)],
                        TaskManagerComponent.PluginUrn,
                        ev.DeviceUId,
                        ev.MaxCount.Match(i => (int?) i, () => null))))
                    .Tap(ignored => messageBus.Send(new CreateComponentCommand(
                        returnAddress.CreateHeader<CreateComponentResult>(
                            returnAddress.CreateSingleMessageChannel<CreateComponentResult>(
                                r => r.Handle((c, d) => Task.CompletedTask,
                                    componentUId => messageBus.Send(new MarkComponentAsUnavailableCommand(componentUId,
                                        Resources.UnavailableComponentToolTipMessage,
                                        Resources.UnavailableComponentToolTipTitle))))),
                        TaskManagerComponent.PluginUrn,
                        Resources.TaskManagerComponentInstanceName,
                        ev.UniqueId,
                        string.Empty,
                        ImmutableList.Create(new TargetComponent(string.Empty,
                            Array.Empty<TargetComponent>())))))
                    .Map(ignored => deviceTargetRepo.Ask(
                        new LoadDeviceTargetByUniqueId(deviceTargetUId)))
                    .IfNone(() => throw new InvalidOperationException())
                    .Tap(deviceTarget => OpenDeserializedComponents(deserializedTasks,
                        deviceTarget,
                        GetAbsolutePath(projectFileName),
                        ev.UniqueId,
                        orchestrator))
                    .Ignore()
                    .TapError(c => orchestrator.Send(new ProjectOpeningFailed()));
            };
        }

        private Task OpenDeserializedComponents(DeserializedProjectComponents deserializedTasks,
            DeviceTarget deviceTarget,
            Func<string, string> getAbsolutePath,
            Guid taskManagerUId,
            Agent orchestrator)
        {
            // triggerFunc is the completion message. With zero saved tasks, IfNone runs it at once
            // so the orchestrator is still told. Otherwise the trigger is sized to the task count:
            // three saved tasks need three trigger.Signal calls before triggerFunc runs. Each task
            // gets a fresh Guid that is used in ComponentOpeningStartedEvent, in its result
            // channel and in OpenComponentFromFileCommand, so the reply is matched to that task.
            return Prelude.Some(Prelude.Fun(() => orchestrator.Send(new AllTasksOpenedFromFile())))
                .Tap(triggerFunc => Prelude.Some(deserializedTasks.Count())
                    .Where(tasksCount => tasksCount > 0)
                    .AsTask()
                    .IfNone(triggerFunc)
                    .Map(_ => Trigger.CreateByCount(deserializedTasks.Count(), triggerFunc))
                    .Tap(trigger => deserializedTasks.ForEach(data =>
                        GetComponent(data, deviceTarget.UniqueId, getAbsolutePath)
                            .AsOption()
                            .Map(tuple => tuple.Append(Guid.NewGuid()))
                            .Tap(tuple => tuple.Apply((targetComponent, fileNames, taskUId) =>
                                messageBus.Send(new ComponentOpeningStartedEvent(taskUId, taskManagerUId, fileNames.ComponentName, Urn.FromNss(targetComponent.EditorPluginName)))))
                            .Map(tuple => tuple.Apply((targetComponent, fileNames, taskUId) => (
                                targetComponent,
                                fileNames,
                                taskUId,
                                returnAddress.CreateChannel<OpenComponentFromFileResult>(
                                    HandleOpenTaskComponentResult(
                                        taskUId,
                                        Urn.FromNss(targetComponent.EditorPluginName),
                                        targetComponent,
                                        taskManagerUId,
                                        fileNames,
                                        deviceTarget.UniqueId,
                                        trigger.Signal,
                                        orchestrator)))))
                            .Tap(tuple => tuple.Apply((targetComponent, fileNames, taskUId, channel) =>
                                messageBus.Send(new OpenComponentFromFileCommand(
                                    returnAddress.CreateHeader<OpenComponentFromFileResult>(channel),
                                    fileNames.GetFileNames().ToImmutableArray(),
                                    Urn.FromNss(targetComponent.EditorPluginName),
                                    taskUId,
                                    Translator.ToDeviceTargetComponent(targetComponent, deviceTarget))))))))
                .Ignore();
        }

        /// <summary>
        /// Builds the reply handler for one task's OpenComponentFromFileCommand. A successful open
        /// is sent as an AddChildComponentCommand under the task manager. A failed open marks the
        /// returned component unavailable and then calls incrementFunc, so the trigger still counts
        /// that task.
        /// </summary>
        private Func<OpenComponentFromFileResult, Task>
            HandleOpenTaskComponentResult(
                Guid taskUId,
                Urn pluginUrn,
                Component targetComponent,
                Guid taskManagerUId,
                ComponentFileNames fileNames,
                string deviceTargetUId,
                Func<Task> incrementFunc,
                Agent orchestrator)
        {
            // projectOpeningFailed wraps sending ProjectOpeningFailed. It is invoked when the
            // project fails to store and from TapError when handling the reply throws.
            return result => Prelude.Some(Prelude.Fun(() => 
                    orchestrator.Send(new ProjectOpeningFailed())))
                .Tap(projectOpeningFailed =>
                    Prelude.Some(Unit.Default)
                        .Tap(unit => result
                            .Handle(projectComponent => Prelude.Some(
                                        returnAddress.CreateSingleMessageChannel<AddChildComponentResult>(r =>
                                            Prelude.Some(Unit.Default)
                                                .Where(ignored => r.IsFailure)
                                                .Match<Task>(ignored =>
                                                        TaskEx.SelectMany(HandleOpenComponentFromFileFailureResult(taskUId, pluginUrn),
                                                            incrementFunc),
                                                    () =>
                                                    {
                                                        // If the add-child reply is a failure, the task is
                                                        // marked unavailable and removed, then incrementFunc
                                                        // runs. On success, these handlers are chained and
                                                        // passed with UpdateProject, so the events that
                                                        // update raises reach the bus. ProjectStored leads
                                                        // to verification, which eventually calls
                                                        // incrementFunc.
                                                        var projectTransactionalHandlers = domainHandlers
                                                            .RegisterTransactionalHandler<TaskAdded>(
                                                                HandleTaskAdded(taskManagerUId))
                                                            .AddTransactionalHandler<ProgramLinkedToTask>(Handle, domainHandlers)
                                                            .AddTransactionalHandler<NonExistentProgramLinkedToTask>(Handle, domainHandlers)
                                                            .AddTransactionalHandler<ProjectStored>(
                                                                HandleProjectStored(taskUId, pluginUrn, incrementFunc),
                                                                domainHandlers);
                                                        // ProjectStoringFailed joins the same chain. That
                                                        // path sends ProjectOpeningFailed and does not call
                                                        // incrementFunc.
                                                        var failedHandler = projectTransactionalHandlers
                                                            .AddTransactionalHandler<ProjectStoringFailed>(ev => 
                                                                    projectOpeningFailed.Invoke(), 
                                                                domainHandlers);

                                                        // The update function throws when the repository has
                                                        // no project. It reloads the device target by uid
                                                        // and throws if that target is missing, then passes
                                                        // the pair of project and target to the cyclic task
                                                        // addition.
                                                        return Prelude.Some(failedHandler)
                                                            .Tap(handler => projectRepo.Send(new UpdateProject(opt =>
                                                                opt.IfNone(() => throw new InvalidOperationException())
                                                                    .Map(project => project.Return()
                                                                        .Append(deviceTargetRepo.Ask(
                                                                                new LoadDeviceTargetByUniqueId(deviceTargetUId))
                                                                            .AsOption()))
                                                                    .Map(tpl => (tpl.Item1, tpl.Item2.GetOrElse(() =>
                                                                        throw new InvalidOperationException())))
                                                                    .Tap(tuple =>
                                                                    {
                                                                        // The task's own UniqueId and ProgramLinks come from
                                                                        // the component the plugin returned, not from the
                                                                        // Guid generated when opening started.
                                                                        if (projectComponent is CyclicTaskComponent task)
                                                                        {
                                                                            return AddNewCyclicTaskComponentToProject(task.UniqueId, 
                                                                                targetComponent,
                                                                                tuple.Item2,
                                                                                fileNames,
                                                                                tuple.Item1,
                                                                                task.ProgramLinks);
                                                                        }
                                                                        else
                                                                        {
                                                                            // Any component type other than CyclicTaskComponent
                                                                            // throws inside the update function.
                                                                            throw new NotSupportedException();
                                                                        }
                                                                    })
                                                                    .Ignore(),
                                                                handler)));
                                                    })))
                                    .Tap(channel => 
                                        messageBus.Send(
                                            new AddChildComponentCommand(
                                                returnAddress.CreateHeader<AddChildComponentResult>(channel),
                                                taskManagerUId, 
                                                projectComponent, 
                                                TaskManagerComponent.PluginUrn))),
                                componentUId => TaskEx.SelectMany(
                                    messageBus.Send(new MarkComponentAsUnavailableCommand(componentUId,
                                        Resources.UnavailableComponentToolTipMessage,
                                        Resources.UnavailableComponentToolTipTitle)),
                                    incrementFunc)))
                        .TapError(ex => projectOpeningFailed.Invoke()));
        }

        /// <summary>
        /// The target component must have exactly one connector. SingleOrDefault throws when there
        /// are two or more, and the ?? throws when there are none. That connector yields the
        /// program link port for the device target. AddTask runs before LinkProgramsToTask because
        /// the links refer to task.UniqueId.
        /// </summary>
        private Task AddNewCyclicTaskComponentToProject(Guid uniqueId, 
            Component targetComponent,
            DeviceTarget deviceTarget,
            ComponentFileNames fileNames,
            Project project,
            FList<PluginsBridge.Messages.ProgramLink> programLinks)
        {
            return Prelude.Some(new TaskComponent(uniqueId, 
                        ProgramLinkPort.From(createPortService
                            .CreateByConnector<Domain.Project.ProgramLink, Domain.Project.ProgramLink>(
                                targetComponent.Connectors.SingleOrDefault() 
                                                ?? throw new InvalidOperationException(), deviceTarget)),
                        new ComponentEditorInfo(Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()),  
                          fileNames.ComponentName, 
                          targetComponent.Id,
                          fileNames))
                .Tap(task => project.Execute(new AddTask(task)))
                .Tap(task => project.Execute(new LinkProgramsToTask(task.UniqueId, 
                    programLinks.Select(Translator.From))))
                .Return()
                .Ignore();
        }

        /// <summary>
        /// Forwards a link to a program that does not exist as its own bus event, carrying the task
        /// uid, program name and order.
        /// </summary>
        private Task Handle(NonExistentProgramLinkedToTask ev)
        {
            return messageBus.Send(new LinkOfNonExistentProgramToTaskCreatedEvent(ev.TaskComponentUId, ev.Link.ProgramName, ev.Link.Order));
        }

        /// <summary>
        /// Forwards a link to an existing program as a bus event with the same three values.
        /// </summary>
        private Task Handle(ProgramLinkedToTask ev)
        {
            return messageBus.Send(new ProgramLinkedToTaskEvent(ev.TaskComponentUId, ev.Link.ProgramName, ev.Link.Order));
        }

        /// <summary>
        /// Turns TaskAdded into ComponentOpenedEvent with the task manager as parent. A missing
        /// maximum connectable count becomes null.
        /// </summary>
        private Func<TaskAdded, Task> HandleTaskAdded(Guid taskManagerUId)
        {
            return ev => messageBus.Send(new ComponentOpenedEvent(new global::ProjectTree.Messages.TaskComponent(
                ev.ComponentUId,
                ev.InstanceName,
                ev.DisplayName,
                ev.PluginUrn,
                taskManagerUId,
                ev.MaxConnectableComponentsCount.Match(i => (int?) i, () => null))));
        }

        /// <summary>
        /// Once the project is stored, the task is verified. The reply's content is ignored, so any
        /// VerifyComponentResult signals the trigger, whether verification passed or failed.
        /// </summary>
        private Func<ProjectStored, Task> HandleProjectStored(Guid taskUId,
            Urn pluginUrn,
            Func<Task> incrementFunc)
        {
            return _ => messageBus.Send(new VerifyComponentCommand(
                    returnAddress.CreateHeader<VerifyComponentResult>(
                        returnAddress.CreateSingleMessageChannel<VerifyComponentResult>(_ => incrementFunc())),
                    taskUId,
                    pluginUrn));
        }
        
        /// <summary>
        /// Looks the component up inside the given device target. Saved file names are made
        /// absolute and passed with fileSystemManager.ExistFile to ComponentFileNames.ByCondition.
        /// A missing component throws InvalidOperationException with the id formatted into the
        /// TargetComponentNotFound message.
        /// </summary>
        private Task<(Component, ComponentFileNames)> GetComponent(DeserializedProjectComponentData data,
            string deviceTargetUId,
            Func<string, string> getAbsolutePath)
        {
            return deviceTargetRepo.Ask<Component>(
                        new LoadComponentById(data.TargetComponentId, deviceTargetUId))
                .AsOption()
                .Match<Component, (Component, ComponentFileNames)>(component =>
                        (component, ComponentFileNames.ByCondition(data.FileNames.Select(getAbsolutePath), 
                            fileSystemManager.ExistFile)),
                    () =>
                        throw new InvalidOperationException(
                            string.Format(Resources.TargetComponentNotFound, data.TargetComponentId)));
        }

        /// <summary>
        /// Resolves each saved name against the project file's folder. For example, a project file
        /// in D:\Projects\Line1 and the name Main.task give D:\Projects\Line1\Main.task.
        /// Path.Combine returns the name unchanged when it is already rooted.
        /// </summary>
        private static Func<string, string> GetAbsolutePath(SingleFileName projectFileName)
        {
            return projectFileName.GetFilePath()
                .AsOption()
                .Map(path => new Func<string, string>(fileName => Path.Combine(path, fileName)))
                .Unwrap();
        }

        /// <summary>
        /// Marks the component unavailable and removes it at the same time. Task.WhenAll completes
        /// when both sends have completed, and the RemoveComponentResult reply is ignored.
        /// </summary>
        private Task HandleOpenComponentFromFileFailureResult(Guid componentUId, Urn pluginUrn)
        {
            return Task.WhenAll(
                messageBus.Send(new MarkComponentAsUnavailableCommand(componentUId,
                    Resources.UnavailableComponentToolTipMessage,
                    Resources.UnavailableComponentToolTipTitle)),
                messageBus.Send(new RemoveComponentCommand(componentUId, returnAddress.CreateHeader(
                            returnAddress.CreateSingleMessageChannel<RemoveComponentResult>(_ =>
                            Task.CompletedTask)), pluginUrn))
            );
        }
    }
}
