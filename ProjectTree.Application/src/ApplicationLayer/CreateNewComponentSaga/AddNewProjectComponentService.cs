/*
 * Handles AddNewComponent messages by asking the editor plugin that owns the target component to
 * create the new component. It reads project metadata, loads the project's first device target and
 * finds the target component there. The component's editor plugin name gives the editor URN.
 * CreateComponentCommand then goes out on the message bus with a reply header. That header points
 * at a single-message channel served by the result adapter. The adapter receives the new
 * component's context and the original header, so the reply can be processed later.
 */
namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

using System.Collections.Immutable;

using AgentModel;
using AgentModel.Contract;

using FunctionalProgramming;

using MessageBus;
using MessageBus.MessageHeaders;

using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;

using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;

using Urn = UniformResourceName.Urn;

internal sealed class AddNewProjectComponentService : BaseAgent
{
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepository;
    private readonly IMessageBus _messageBus;
    /// <summary>
    /// Creates the reply header and the single-message channel that receive the editor's response
    /// to CreateComponentCommand.
    /// </summary>
    private readonly IReturnAddress _returnAddress;
    private readonly ICreateNewComponentResultAdapter _createComponentConsumer;

    public AddNewProjectComponentService(
        IAgent<Exception> errorHandler, 
        IRepositoryAgent<Project> projectRepository, 
        IRepositoryAgent<DeviceTarget> deviceTargetRepository, 
        IMessageBus messageBus, 
        IReturnAddress returnAddress, 
        ICreateNewComponentResultAdapter createComponentConsumer)
        : base(errorHandler)
    {
        _projectRepository = projectRepository;
        _deviceTargetRepository = deviceTargetRepository;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _createComponentConsumer = createComponentConsumer;
        
        // Both message types are registered in the constructor so the agent can accept them as
        // soon as it exists.
        RegisterHandler<AddNewComponent>(this.Handle);
        RegisterHandler<AddNewExtensionDevice>(this.Handle);
    }

    private Task Handle(AddNewExtensionDevice arg)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// A missing device target or target component throws InvalidOperationException, just as
    /// missing metadata does. In each of these cases no command is sent.
    /// </summary>
    private Task Handle(AddNewComponent c)
    {
        // The repository is cast to IReplyAgent so it can be asked for MetaData with a typed
        // reply.
        return ((IReplyAgent)_projectRepository).Ask<MetaData>(new ProjectRepository.LoadMetaData())
            .AsOption()
            .Match(
                Some: projectMetaData => _deviceTargetRepository
                    .Ask(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(projectMetaData.DeviceTargetUIds.Head)).AsOption()
                    .IfNone(() => throw new InvalidOperationException())
                    .Map(
                        target => (target, target.FindComponentById(c.TargetComponentId).GetOrElse(() => throw new InvalidOperationException()))
                    )
                    .Map(tuple => (tuple.Item1, tuple.Item2, Urn.FromNss(tuple.Item2.EditorPluginName)))
                    .Map(
                        tuple => _messageBus.Send(
                            new CreateComponentCommand(
                                replyTo: this._returnAddress.CreateHeader(
                                    this._returnAddress.CreateSingleMessageChannel(
                                        this._createComponentConsumer.Handle(
                                            c.TargetComponentId, 
                                            c.NewComponentInstanceName,
                                            c.ParentComponentUId,
                                            c.DeviceComponentUId,
                                            tuple.Item3, 
                                            c.Header))),
                                targetEditorUrn: tuple.Item3, 
                                c.NewComponentInstanceName, 
                                c.NewComponentUId, 
                                projectMetaData.FileName.GetFilePath(), 
                                targetComponentPath: ImmutableList.Create(Translator.ToDeviceTargetComponent(tuple.Item2, tuple.Item1)))
                        )
                    ),
                None: () =>
                {
                    throw new InvalidOperationException();
                }
            );
    }
}
