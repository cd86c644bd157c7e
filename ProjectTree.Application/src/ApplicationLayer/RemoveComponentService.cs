/*
 * Runs component removal as a saga. One of three configure messages stores the ids and the reply
 * header, then queues a pivoting step that removes the component from its plugin or extension. It
 * follows that with repeatable steps that remove the component from the project and then serialize
 * the project. Each step moves on by calling ContinueSaga or stops the saga by calling
 * SagaFailure. Either ending sends a RemoveComponentResult on the stored return channel and then
 * completes the shared completion header.
 */
using System;
using System.Threading.Tasks;
using FunctionalProgramming;
using UniformResourceName;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using MessageBus.Messages;
using MessageBus.MessageHeaders;
using ExtensionsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using global::JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.CommandResults;
using ExtensionsBridge.Messages.CommandResults;
using RemoveComponentResult = ProjectTree.Messages.CommandResults.RemoveComponentResult;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed partial class RemoveComponentService : Orchestrator
{
    private readonly IMessageBus _messageBus;
    private readonly IAgent _projectSerializer;
    private readonly IDomainHandlers _domainHandlers;
    /// <summary>
    /// Completed only after the result has been sent, in both OnSagaCompleted and OnSagaFailed.
    /// </summary>
    private readonly CompletionHeader _header;
    private readonly IRepositoryAgent<Project> _projectRepository;
    /// <summary>
    /// Builds the return-address headers that route plugin and extension replies back to a given
    /// channel.
    /// </summary>
    private readonly IReturnAddress _returnAddress;
    /// <summary>
    /// The Option fields stay None until a configure handler sets them. The steps call Unwrap on
    /// them, so a step must not run before its configure message.
    /// </summary>
    private Option<ReturnAddressHeader<RemoveComponentResult>> _returnChannelHeader;
    private Option<Guid> _componentUId;
    private Option<Urn> _pluginUrn;
    /// <summary>
    /// Set only by the POU and task configure messages. The configurator-device path never sets or
    /// reads it.
    /// </summary>
    private Option<Guid> _deviceComponentUId;


    public RemoveComponentService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository, IReturnAddress returnAddress, IMessageBus messageBus,
        IAgent projectSerializer, CompletionHeader header,
        IDomainHandlers domainHandlers) :
        base(errorHandler, logAgent)
    {
        _projectRepository = projectRepository;
        _returnAddress = returnAddress;
        _messageBus = messageBus;
        _projectSerializer = projectSerializer;
        _header = header;
        _domainHandlers = domainHandlers;
        RegisterHandler<ConfigureForRemovePou>(Handle);
        RegisterHandler<ConfigureForRemoveTask>(Handle);
        RegisterHandler<ConfigureForConfiguratorDevice>(Handle);
    }

    private Task Handle(ConfigureForRemovePou c)
    {
        _componentUId = c.ComponentUId;
        _pluginUrn = c.PluginUrn;
        _deviceComponentUId = c.DeviceComponentUId;
        _returnChannelHeader = c.ReturnAddressHeader;
        // The steps run in the order they are added. The pivoting plugin step comes first, and the
        // project edit and the save are repeatable steps that follow it.
        AddPivotingStep("RemovePouComponentFromPlugin", RemoveComponentFromPlugin, null);
        AddRepeatableStep("RemovePouComponentFromProject", RemovePouComponentFromProject);
        AddRepeatableStep("SerializeProject", SerializeProject);
        return Task.CompletedTask;
    }

    private Task Handle(ConfigureForRemoveTask c)
    {
        _componentUId = c.ComponentUId;
        _pluginUrn = c.PluginUrn;
        _deviceComponentUId = c.DeviceComponentUId;
        _returnChannelHeader = c.ReturnAddressHeader;
        AddPivotingStep("RemoveTaskComponentFromPlugin", RemoveComponentFromPlugin, null);
        AddRepeatableStep("RemoveTaskComponentFromProject", RemoveTaskComponentFromProject);
        AddRepeatableStep("SerializeProject", SerializeProject);
        return Task.CompletedTask;
    }

    private Task Handle(ConfigureForConfiguratorDevice c)
    {
        _componentUId = c.ComponentUId;
        _pluginUrn = c.PluginUrn;
        // This message provides no device id.
        _returnChannelHeader = c.ReturnAddressHeader;
        AddPivotingStep("RemoveConfiguratorDeviceFromExtension", RemoveConfiguratorDeviceFromExtension, null);
        AddRepeatableStep("RemoveConfiguratorDeviceFromProject", RemoveConfiguratorDeviceFromProject);
        AddRepeatableStep("SerializeProject", SerializeProject);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The pivot of the POU and task paths. The plugin named by the stored URN is asked to remove
    /// the component; its RemoveComponentResult comes back on a one-shot channel, and HandleResult
    /// turns it into ContinueSaga or SagaFailure, so the project is changed only after the plugin
    /// has removed the component.
    /// </summary>
    private Task RemoveComponentFromPlugin()
    {
        return SendRemoveCommand(
            _returnAddress.CreateSingleMessageChannel<PluginsBridge.Messages.CommandResults.RemoveComponentResult>(HandleResult));
    }

    /// <summary>
    /// The pivot of the configurator-device path. The configurator is asked to remove the device,
    /// and its RemoveDeviceResult, arriving on a one-shot channel, continues or fails the saga.
    /// </summary>
    private Task RemoveConfiguratorDeviceFromExtension()
    {
        return SendRemoveCommand(CreateHeader(_returnAddress.CreateSingleMessageChannel<RemoveDeviceResult>(HandleResult)));
    }

    private Task RemovePouComponentFromProject()
    {
        // The update callback throws InvalidOperationException when the repository holds no
        // project. That exception, or any exception from the domain command, fails the update: the
        // repository restores the project and calls SagaFailure. After a successful update,
        // ComponentRemovedEvent is published before the saga continues.
        return _projectRepository.Send(new UpdateProject(
            opt => Task.CompletedTask
                .Then<Option<Project>>(opt.ThrowIfNone<InvalidOperationException>)
                .Tap(project => { project.Execute(new RemovePouComponent(_componentUId.Unwrap(), _deviceComponentUId.Unwrap())); }),
            _ => _messageBus.Send(new ComponentRemovedEvent(_componentUId.Unwrap())).Then(ContinueSaga),
            SagaFailure));
    }

    private Task RemoveTaskComponentFromProject()
    {
        // This follows the POU path but also registers a transactional handler. Any
        // ProgramUnlinkedFromAllTasks raised while the task is removed is therefore published as a
        // ProgramStateChangedEvent.
        return _projectRepository.Send(new UpdateProject(
            opt => Task.CompletedTask
                .Then<Option<Project>>(opt.ThrowIfNone<InvalidOperationException>)
                .Tap(project => { project.Execute(new RemoveTaskComponent(_componentUId.Unwrap(), _deviceComponentUId.Unwrap())); }),
            _ => _messageBus.Send(new ComponentRemovedEvent(_componentUId.Unwrap())).Then(ContinueSaga),
            SagaFailure,
            _domainHandlers.RegisterTransactionalHandler<ProgramUnlinkedFromAllTasks>(Handle())));
    }

    private Task RemoveConfiguratorDeviceFromProject()
    {
        // Only the component id is used here, because removing a configurator device needs no
        // device id.
        return _projectRepository.Send(new UpdateProject(
            opt => Task.CompletedTask
                .Then<Option<Project>>(opt.ThrowIfNone<InvalidOperationException>)
                .Tap(project => { project.Execute(new RemoveConfiguratorDevice(_componentUId.Unwrap())); }),
            _ => _messageBus.Send(new ComponentRemovedEvent(_componentUId.Unwrap())).Then(ContinueSaga),
            SagaFailure));
    }

    /// <summary>
    /// A program reported as unlinked from all tasks is announced with state false.
    /// </summary>
    private Func<ProgramUnlinkedFromAllTasks, Task> Handle()
    {
        return async @event => { await _messageBus.Send(new ProgramStateChangedEvent(@event.ProgramComponentUId, false)); };
    }

    /// <summary>
    /// The repository supplies a snapshot that is passed to the serializer. On success
    /// ProjectSavedEvent is sent and the saga continues, and a serializer failure fails the saga.
    /// </summary>
    private Task SerializeProject()
    {
        return _projectRepository.Send(new SerializeProject(
            snapshot => _projectSerializer.Send(new Messages.ProjectSerializer.Serialize(
                snapshot, _ => _messageBus.Send(new ProjectSavedEvent()).Then(ContinueSaga), SagaFailure)
        )));
    }

    /// <summary>
    /// The result flag marks failure, so success sends false. For example, if every step calls
    /// ContinueSaga, the caller receives RemoveComponentResult(false).
    /// </summary>
    protected override Task OnSagaCompleted()
    {
        return Task.CompletedTask
            .Then(() => _returnChannelHeader.Unwrap().ResultChannel.Send(new RemoveComponentResult(false)))
            .Then(() => { _header.Complete(); });
    }

    /// <summary>
    /// This sends true. A step that calls SagaFailure, such as a plugin reply with IsFailure set,
    /// ends here.
    /// </summary>
    protected override Task OnSagaFailed()
    {
        return Task.CompletedTask
            .Then(() => _returnChannelHeader.Unwrap().ResultChannel.Send(new RemoveComponentResult(true)))
            .Then(() => { _header.Complete(); });
    }

    /// <summary>
    /// Some() supplies a value so that Tap can turn the plugin reply into ContinueSaga or
    /// SagaFailure.
    /// </summary>
    private Task<Option<Unit>> HandleResult(PluginsBridge.Messages.CommandResults.RemoveComponentResult result)
    {
        return Prelude.Some()
            .Tap(_ => result.IsFailure ? SagaFailure() : ContinueSaga());
    }

    private Task SendRemoveCommand(IMessageChannel<PluginsBridge.Messages.CommandResults.RemoveComponentResult> channel)
    {
        // The reply header wraps the given channel, so the plugin's RemoveComponentResult arrives
        // there. The command also carries the component id and the plugin URN.
        return _messageBus.Send(new RemoveComponentCommand(_componentUId.Unwrap(), _returnAddress.CreateHeader(channel), _pluginUrn.Unwrap()));
    }

    private Task HandleResult(RemoveDeviceResult result)
    {
        // An extension reply with IsFailure set stops the saga, and any other reply moves it on.
        return result.IsFailure ? SagaFailure() : ContinueSaga();
    }

    private ReturnAddressHeader<RemoveDeviceResult> CreateHeader(
        IMessageChannel<RemoveDeviceResult> channel)
    {
        return _returnAddress.CreateHeader(channel);
    }

    private Task SendRemoveCommand(ReturnAddressHeader<RemoveDeviceResult> header)
    {
        // The component id is sent as the CorrelationId because the command itself carries only
        // the reply header.
        return _messageBus.Send(new RemoveDeviceCommand(header)
            { CorrelationId = _componentUId.Unwrap() });
    }
}
