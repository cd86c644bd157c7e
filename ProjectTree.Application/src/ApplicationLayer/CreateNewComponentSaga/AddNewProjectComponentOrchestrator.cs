/*
 * Runs a two-step saga that adds a component to the open project. The first step loads the project
 * metadata and the device target, and finds the component that will hold the new one. It saves
 * that component's editor plugin URN and sends the plugin a create command; the plugin's reply is
 * stored in _result and resumes the saga. The second step gives that reply, the context ids and
 * the saved URN to the result adapter, which either continues or fails the saga. Either outcome is
 * reported to the requester through the context's return channel.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using MessageBus;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;
using static FunctionalProgramming.Prelude;
using ProjectRepository = ProjectTree.Application.Messages.ProjectRepository;
using DeviceTargetRepository = ProjectTree.Application.Messages.DeviceTargetRepository;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

internal sealed class AddNewProjectComponentOrchestrator : Orchestrator
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    private readonly IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> _deviceTargetRepository;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly ICreateComponentResultAdapter _createComponentResultAdapter;

    private readonly AddNewComponentContext _context;

    /// <summary>
    /// Set in the first step and unwrapped in the second, so AddComponentToProject depends on
    /// SendCommandToPlugin having run first.
    /// </summary>
    private Option<Urn> _senderPluginUrn;
    /// <summary>
    /// Filled only by the reply channel's callback when the plugin answers.
    /// </summary>
    private Option<PluginsBridge.Messages.CommandResults.CreateComponentResult> _result;
        
    public AddNewProjectComponentOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Domain.Project.Project> projectRepository,
        IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> deviceTargetRepository,
        IMessageBus messageBus, 
        IReturnAddress returnAddress,
        ICreateComponentResultAdapter createComponentResultAdapter,
        AddNewComponentContext context) : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _projectRepository = projectRepository;
        _deviceTargetRepository = deviceTargetRepository;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _createComponentResultAdapter = createComponentResultAdapter;
        _context = context;
            
        // Steps are registered in this order, so the plugin command runs before the project update
        // that consumes its reply.
        AddPivotingStep("SendCommandToPlugin", SendCommandToPlugin, null);
        AddRepeatableStep("AddComponentToProject", AddComponentToProject);
    }

    private Task SendCommandToPlugin() =>
        TryCatch(() => 
            _projectRepository.Ask<Domain.Project.MetaData>(new ProjectRepository.LoadMetaData()).AsOption().Match(
                projectMetaData => 
                    _deviceTargetRepository
                        .Ask<Option<Domain.DeviceTarget.DeviceTarget>>(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(projectMetaData.DeviceTargetUIds.Head))
                        .GetOrElse(() => throw new InvalidOperationException())
                        .Then(target => (target, target.FindComponentById(_context.TargetComponentId).Unwrap()))
                        .Then(tuple => (tuple.Item1, tuple.Item2, Urn.FromNss(tuple.Item2.EditorPluginName)))
                        .Peek(tuple =>  _senderPluginUrn = tuple.Item3)
                        .Then(tuple => 
                            _messageBus.Send(new CreateComponentCommand(
                                replyAddress: _returnAddress.CreateHeader<PluginsBridge.Messages.CommandResults.CreateComponentResult>(
                                    _returnAddress.CreateSingleMessageChannel<PluginsBridge.Messages.CommandResults.CreateComponentResult>(r =>
                                        Task.CompletedTask.Then(() => _result = r).Then(ContinueSaga))),
                                pluginUrn: tuple.Item3, 
                                newComponentInstanceName: _context.NewComponentInstanceName, 
                                newComponentUId: _context.NewComponentUId,
                                projectPath: projectMetaData.FileName.GetFilePath(),
                                children: ImmutableList.Create(Translator.ToDeviceTargetComponent(tuple.Item2, tuple.Item1))))),
                    () => throw new InvalidOperationException()))
            .MatchError(error => 
                Task.CompletedTask.Then(() => _errorHandler.Send(error)).Then(SagaFailure), default);

    /// <summary>
    /// Passes the plugin's reply, the context ids and the saved plugin URN to the adapter. The
    /// trigger lets the adapter either resume or fail the saga, and it sets no time limit.
    /// </summary>
    private Task AddComponentToProject() =>
         _result.Map(result => 
             _createComponentResultAdapter.Handle(
                 result, 
                 _context.TargetComponentId, 
                 _context.NewComponentInstanceName, 
                 _context.ParentComponentUId,
                 _context.DeviceComponentUId,
                 _senderPluginUrn.Unwrap(),
                 Trigger.Create(ContinueSaga, SagaFailure, AgentModel.Timeout.AsInfinite()))).AsTask();

    /// <summary>
    /// In both outcomes the requester's result is sent first, and only then is the request header
    /// completed.
    /// </summary>
    protected override Task OnSagaCompleted() => 
        _context.ReturnChannel.Send(AddNewComponentResult.AsSuccess()).Then(_context.Header.Complete);
        
    protected override Task OnSagaFailed() => 
        _context.ReturnChannel.Send(AddNewComponentResult.AsFailure()).Then(_context.Header.Complete);
}
