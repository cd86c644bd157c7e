/*
 * Builds the dependency-injection graph for the project tree and exposes it as one message
 * endpoint. The constructor creates a Ninject kernel that loads InjectModule's bindings, then adds
 * the host's own agents, message broker, cancellation agent, return address and language-server
 * proxy as constants. It then resolves MessageAdapter, which pulls in the repositories, services,
 * dispatchers and orchestrator factories it needs. After construction, every Handle, CanHandle and
 * UnhandledError call is forwarded to that single adapter instance.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using LanguageServerProxy.Messages;
using MessageBus;
using Ninject;
using Ninject.Modules;
using ProjectTree.Application;
using ProjectTree.Application.ApplicationLayer;
using ProjectTree.Application.ApplicationLayer.ChangeFileNameByComponentNameSaga;
using ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;
using ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;
using ProjectTree.Application.ApplicationLayer.LinkProgramToTaskSaga;
using ProjectTree.Application.ApplicationLayer.OnlineMode;
using ProjectTree.Application.ApplicationLayer.OpenProjectSaga;
using ProjectTree.Application.ApplicationLayer.RemoveCommunicationComponentSaga;
using ProjectTree.Application.ApplicationLayer.SyncComponentNameSaga;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.FileSystem;
using ProjectTree.DAL;
using ProjectTree.Infrastructure;
using ProjectTree.Infrastructure.Adapters;
using ProjectTree.Infrastructure.Details;
using ProjectTree.Infrastructure.Details.DeviceTarget;
using TargetParser;

namespace ProjectTree
{
    /// <summary>
    /// Endpoint the host talks to. It owns the kernel only for the length of the constructor and
    /// keeps just the resolved adapter.
    /// </summary>
    public class CompositionRoot : IMessageEndPoint
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so all calls go to the same adapter and
        /// the objects it holds.
        /// </summary>
        private readonly MessageAdapter _messageAdapter;

        public CompositionRoot(MessageBroker messageBroker, IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
            ICancellationAgent cancellationAgent, IReturnAddress returnAddress, IAgent<ILanguageServerMessage> languageServerProxy)
        {
            // The StandardKernel constructor loads InjectModule right away, so the module's
            // bindings exist before the constants below are added.
            var kernel = new StandardKernel(new InjectModule());

            // The host's instances are bound as constants, so every resolved component gets these
            // same objects rather than new ones. They must be bound before MessageAdapter is
            // resolved, since its graph depends on them.
            kernel.Bind<IAgent<LogMessage>>().ToConstant(logAgent).InSingletonScope();
            kernel.Bind<IAgent<Exception>>().ToConstant(errorHandler).InSingletonScope();
            kernel.Bind<IMessageBus>().ToConstant(messageBroker).InSingletonScope();
            kernel.Bind<ICancellationAgent>().ToConstant(cancellationAgent).InSingletonScope();
            kernel.Bind<IReturnAddress>().ToConstant(returnAddress).InSingletonScope();
            kernel.Bind<IAgent<ILanguageServerMessage>>().ToConstant(languageServerProxy).InSingletonScope();
            // Resolving here builds MessageAdapter and every singleton it depends on. If a binding
            // it needs is missing, the constructor throws.
            _messageAdapter = kernel.Get<MessageAdapter>();
        }

        /// <summary>
        /// Returns the adapter's task unchanged, so awaiting it waits for the adapter's own
        /// handling.
        /// </summary>
        public Task Handle(Message command)
        {
            return _messageAdapter.Handle(command);
        }
        /// <summary>
        /// Whether an event is accepted is decided entirely by the adapter.
        /// </summary>
        public bool CanHandle(Event @event)
        {
            return _messageAdapter.CanHandle(@event);
        }

        /// <summary>
        /// Errors the bus could not route elsewhere are handed to the adapter as well.
        /// </summary>
        public Task UnhandledError(Exception exception)
        {
            return _messageAdapter.UnhandledError(exception);
        }
    }

    /// <summary>
    /// Holds the application's own bindings, all in singleton scope, so each type or interface
    /// resolves to one shared instance per kernel.
    /// </summary>
    class InjectModule : NinjectModule
    {
        public override void Load()
        {
            // The attribute's full name serves as the metadata key on every plain IAgent binding
            // below. Each binding stores a different InjectingAgentType under this key, which is
            // the only thing that tells these IAgent bindings apart.
            var injectAgentAttributeFullName = typeof(InjectAgentAttribute).FullName;
            Bind<IRepositoryAgent<Project>>().To<ProjectRepository>().InSingletonScope();
            Bind<IRepositoryAgent<DeviceTarget>>().To<DeviceTargetRepository>().InSingletonScope();
            Bind<MessageAdapter>().ToSelf().InSingletonScope();
            Bind<IAddPouComponentOrchestratorFactory>().To<AddPouComponentOrchestratorFactory>().InSingletonScope();
            Bind<IGenerateProjectComponentUniqueNameService>().To<GenerateProjectComponentUniqueNameService>().InSingletonScope();
            // ToMethod defers the call to Agents.StartDomainHandlers until the first request. By
            // then the host's error and log agents, bound after this module loads, are available
            // from the kernel.
            Bind<IDomainHandlers>().ToMethod(c => Agents.StartDomainHandlers(c.Kernel.Get<IAgent<Exception>>(), c.Kernel.Get<IAgent<LogMessage>>()))
                .InSingletonScope();
            // A single binding for two interfaces, so in singleton scope both
            // IAgent<FileSystemManagerMessage> and IFileSystemManager resolve to the same
            // FileSystemManager.
            Bind<IAgent<FileSystemManagerMessage>, IFileSystemManager>().To<FileSystemManager>().InSingletonScope();
            // If there is no current Avalonia application, or its lifetime is not a classic
            // desktop lifetime, the null-conditional chain passes null arguments. The singleton
            // keeps whatever value it got on first resolution.
            Bind<CommandLineArguments>().ToMethod(_ => new CommandLineArguments(
                (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.Args))
                .InSingletonScope();
            // The same metadata pattern repeats for the other services bound to plain IAgent: the
            // serializers, load-targets, build, device-polling, configurator-device,
            // write-to-device and online-mode services.
            Bind<IAgent>().To<ProjectSerializer>().InSingletonScope().WithMetadata(injectAgentAttributeFullName, InjectingAgentType.Serializer);
            Bind<IAgent>().To<LoadTargetsService>().InSingletonScope().WithMetadata(injectAgentAttributeFullName, InjectingAgentType.LoadTargetsService);
            Bind<IFindTargetsFilenamesService>().To<FindTargetFilenamesService>().InSingletonScope();
            Bind<IAgent>().To<TargetSerializer>().InSingletonScope().WithMetadata(injectAgentAttributeFullName, InjectingAgentType.TargetSerializer);
            // Like the domain handlers, this dispatcher is started lazily on first request, using
            // the error and log agents taken from the kernel.
            Bind<ISequentiallyMessageDispatcher>().ToMethod(c => Agents.StartSequentiallyMessageDispatcher(c.Kernel.Get<IAgent<Exception>>(), c.Kernel.Get<IAgent<LogMessage>>()))
                .InSingletonScope();
            // Built the same way as the dispatcher above, with one extra value, 7000, passed
            // through as the third argument.
            Bind<IMessageDispatcherWithConfirmation>().ToMethod(c => Agents.StartMessageDispatcherWithConfirmation(c.Kernel.Get<IAgent<Exception>>(), c.Kernel.Get<IAgent<LogMessage>>(), 7000))
                .InSingletonScope();
            Bind<CreatePouComponentService>().ToSelf().InSingletonScope();
            Bind<ICreatePortService>().To<CreatePortService>().InSingletonScope();
            Bind<CreateTaskManagerComponentService>().ToSelf().InSingletonScope();
            // Domain-event handlers are bound by event type, so each event type resolves to one
            // handler instance.
            Bind<IDomainEventHandler<PouAdded>>().To<PouAddedEventHandler>().InSingletonScope();
            // The interface is written fully qualified to choose this namespace's
            // ITaskManagerAddedEventHandler.
            Bind<ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga.ITaskManagerAddedEventHandler>().To<TaskManagerAddedEventHandler>().InSingletonScope();
            Bind<ITargetParser>().To<Parser>().InSingletonScope();
            Bind<IAgent<ProgramsLinkedToTask>>().To<ProgramsLinkedToTaskEventHandler>().InSingletonScope();
            Bind<IAgent<ProgramUnlinkedFromTask>>().To<ProgramUnlinkedFromTaskEventHandler>().InSingletonScope();
            Bind<IAgent<ProgramLinkOrderChanged>>().To<ProgramLinkOrderChangedEventHandler>().InSingletonScope();
            Bind<IAgent>().To<BuildProjectService>().InSingletonScope().WithMetadata(injectAgentAttributeFullName, InjectingAgentType.BuildProjectService);
            Bind<IAddNewProjectComponentOrchestratorFactory>().To<AddNewProjectComponentOrchestratorFactory>().InSingletonScope();
            Bind<ICreateComponentResultAdapter>().To<CreateNewComponentResultAdapter>().InSingletonScope();
            Bind<IAgent>().To<StartDevicePollingService>().InSingletonScope().WithMetadata(injectAgentAttributeFullName, InjectingAgentType.StartDevicePollingService);
            Bind<IAgent<ComponentNameChanged>>().To<ComponentNameChangedEventHandler>().InSingletonScope();
            Bind<IAgent>().To<AddConfiguratorDeviceComponentService>().InSingletonScope().WithMetadata(injectAgentAttributeFullName, InjectingAgentType.AddConfiguratorDeviceComponent);
            Bind<IAgent<IFortProxyMessage>>().To<FortProxy>().InSingletonScope();
            Bind<ITaskOrchestratorFactory>().To<TaskOrchestratorFactory>().InSingletonScope();
            Bind<ITaskManagerOrchestratorFactory>().To<TaskManagerOrchestratorFactory>().InSingletonScope();
            Bind<ICommunicationComponentOrchestratorFactory>().To<CommunicationComponentOrchestratorFactory>().InSingletonScope();
            Bind<ICommunicationsOrchestratorFactory>().To<CommunicationsOrchestratorFactory>().InSingletonScope();
            Bind<IPouComponentsOrchestratorFactory>().To<PouComponentsOrchestratorFactory>().InSingletonScope();
            Bind<IRemoveComponentOrchestratorFactory>().To<RemoveComponentOrchestratorFactory>().InSingletonScope();
            Bind<IConfiguratorDeviceOrchestratorFactory>().To<ConfiguratorDeviceOrchestratorFactory>().InSingletonScope();
            Bind<IDeviceOrchestratorFactory>().To<DeviceOrchestratorFactory>().InSingletonScope();
            Bind<IOpenProjectOrchestratorFactory>().To<ProjectOrchestratorFactory>().InSingletonScope();
            Bind<IImportTagsOrchestratorFactory>().To<ImportTagsOrchestratorFactory>().InSingletonScope();
            Bind<IRenameComponentServiceFactory>().To<RenameComponentServiceFactory>().InSingletonScope();
            Bind<IRollbackComponentChangesFactory>().To<RollbackComponentChangesServiceFactory>().InSingletonScope();
            Bind<ILinkProgramsToTaskOrchestratorFactory>().To<LinkProgramsToTaskOrchestratorFactory>().InSingletonScope();
            Bind<ISyncComponentNameOrchestratorFactory>().To<SyncComponentNameOrchestratorFactory>().InSingletonScope();
            Bind<IChangeFileNameByComponentNameOrchestratorFactory>().To<ChangeFileNameByComponentNameOrchestratorFactory>().InSingletonScope();
            Bind<IUnlinkProgramFromTaskOrchestratorFactory>().To<UnlinkProgramFromTaskOrchestratorFactory>().InSingletonScope();
            Bind<IRemoveCommunicationComponentOrchestratorFactory>().To<RemoveCommunicationComponentOrchestratorFactory>().InSingletonScope();
            Bind<ICreateNewProjectOrchestratorFactory>().To<CreateNewProjectOrchestratorFactory>().InSingletonScope();
            Bind<IResetServiceFactory>().To<ResetServiceFactory>().InSingletonScope();
            Bind<ISaveProjectServiceFactory>().To<SaveProjectServiceFactory>().InSingletonScope();
            Bind<ICheckComponentAddingPossibilityService>().To<CheckComponentAddingPossibilityService>().InSingletonScope();
            Bind<IAddCommunicationComponentService>().To<AddCommunicationComponentService>().InSingletonScope();
            Bind<IAddCommunicationInterfaceService>().To<AddCommunicationInterfaceService>().InSingletonScope();
            Bind<IAddNewTaskComponentService>().To<AddNewTaskComponentService>().InSingletonScope();
            Bind<IAgent>().To<WriteProjectToDeviceService>().InSingletonScope().WithMetadata(injectAgentAttributeFullName, InjectingAgentType.WriteProjectToDeviceService);
            Bind<IAgent>().To<EnableOnlineModeService>().InSingletonScope().WithMetadata(injectAgentAttributeFullName, InjectingAgentType.EnableOnlineModeService);
        }
    }
}
