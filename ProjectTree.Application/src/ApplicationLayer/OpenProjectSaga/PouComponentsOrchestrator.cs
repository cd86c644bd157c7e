/*
 * Opens every program, function and function-block component listed in the PouContext, adds the
 * opened ones to the project, verifies them and flags the failures. It runs as a saga of four
 * steps, in the order the constructor registers them. The first step sends one open command per
 * component over the message bus and sorts each reply into one of two shared lists, opened or
 * unavailable; a counting trigger moves the saga on once every reply has arrived. The later steps
 * read those lists: opened components are added inside one project update whose domain events
 * announce each part or mark it unavailable, then verified, and components that never opened are
 * marked unavailable last. The context's completion is called whether the saga completes or fails.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using Ninject;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Properties;
using ProjectTree.Messages.Events;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

internal sealed class PouComponentsOrchestrator
    : Orchestrator
{
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly PouContext _context;
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    private readonly IDomainHandlers _domainHandlers;
    /// <summary>
    /// Contexts of components whose open reply was a failure; filled by the opening step and read
    /// only by MarkUnavailableComponents.
    /// </summary>
    private FList<PouComponentContext> _unavailableComponents = FList.Empty;
    /// <summary>
    /// Components whose open reply succeeded, newest reply first because entries are added at the
    /// front; both the add and the verify steps iterate it.
    /// </summary>
    private FList<ProjectComponent> _openedComponents = FList<ProjectComponent>.Empty;

    internal PouComponentsOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        PouContext context,
        IRepositoryAgent<Domain.Project.Project> projectRepository,
        IDomainHandlers domainHandlers)
        : base(errorHandler, logAgent)
    {
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _context = context;
        _projectRepository = projectRepository;
        _domainHandlers = domainHandlers;

        // Step order matters: adding and verifying read _openedComponents and marking reads
        // _unavailableComponents, and only this first step fills those lists.
        AddPivotingStep(nameof(OpenAllPouComponentsFromFile), OpenAllPouComponentsFromFile, null);
        AddRepeatableStep(nameof(AddAllPouComponentsToProject), AddAllPouComponentsToProject);
        AddRepeatableStep(nameof(VerifyAllPouComponents), VerifyAllPouComponents);
        AddRepeatableStep(nameof(MarkUnavailableComponents), MarkUnavailableComponents);
    }

    /// <summary>
    /// For each component it announces that opening has started, builds the reply handler and then
    /// sends the open command, whose single-message return channel is bound to that handler. A
    /// success adds the returned ProjectComponent to _openedComponents; a failure adds the
    /// component's context to _unavailableComponents. Both branches update through
    /// FListInterlocked, because each reply is handled on its own, and both signal the trigger
    /// exactly once.
    /// </summary>
    private Task OpenAllPouComponentsFromFile()
    {
        // With nothing to open there is no reply to wait for, so the saga continues at once.
        if (_context.PouComponents.IsEmpty)
        {
            return ContinueSaga();
        }

        // One signal is expected per component, so with three components ContinueSaga runs after
        // the third reply, whatever mix of successes and failures came back.
        return Trigger
            .CreateByCount(
                _context.PouComponents.Count(),
                ContinueSaga)
            .Some()
            .Tap(trigger => _context.PouComponents.ForEach(componentContext => _messageBus.Send(
                    new ComponentOpeningStartedEvent(
                        componentContext.ComponentUId,
                        _context.PouUId,
                        componentContext.FileNames.ComponentName,
                        componentContext.Content.PluginUrn))
                .Then(() =>
                    Prelude
                        .Fun((OpenComponentFromFileResult result) =>
                            result.Handle(
                                (projectComponent, _) => Task
                                    .CompletedTask
                                    .Then(() => FListInterlocked.Update(
                                        ref _openedComponents,
                                        (list, arg) => list.AddFirst(arg),
                                        projectComponent))
                                    .Then(trigger.Signal),
                                _ => Task
                                    .CompletedTask
                                    .Then(() => FListInterlocked.Update(
                                        ref _unavailableComponents,
                                        (list, arg) => list.AddFirst(arg),
                                        componentContext))
                                    .Then(trigger.Signal))))
                .Then(handle => _messageBus.Send(new OpenComponentFromFileCommand(
                                _returnAddress.CreateHeader<OpenComponentFromFileResult>(
                                    _returnAddress.CreateSingleMessageChannel<OpenComponentFromFileResult>(handle)),
                                componentContext.FileNames.GetFileNames().ToArray().ToImmutableArray(),
                                componentContext.Content.PluginUrn,
                                componentContext.ComponentUId,
                                new TargetComponent(string.Empty, Array.Empty<TargetComponent>()))))));
    }

    /// <summary>
    /// Runs every add inside one UpdateProject on the repository, and a missing project throws
    /// InvalidOperationException. Each opened component is matched to exactly one context by
    /// ComponentUId (Single throws on none or on duplicates) and is dispatched by its runtime type;
    /// any other type throws. A successful update continues the saga, while a failed one ends it
    /// through SagaFailure.
    /// </summary>
    private Task AddAllPouComponentsToProject()
    {
        // Functions and function blocks are added against _context.DeviceUId; programs are added
        // without a device. The transactional handlers registered below turn the added and
        // invalid-added events raised here into bus messages.
        return _projectRepository
            .Send(new UpdateProject(option =>
                option
                    .ThrowIfNone<InvalidOperationException>()
                    .Tap(project => _openedComponents.ForEach(openedComponent =>
                        _context
                            .PouComponents
                            .Single(c => c.ComponentUId == openedComponent.UniqueId)
                            .Some()
                            .Tap(componentContext => openedComponent switch
                            {
                                ProgramComponent c => AddProgram(project, c, componentContext),
                                FunctionComponent f => AddFunction(project, f, componentContext, _context.DeviceUId),
                                FunctionBlockComponent fb => AddFunctionBlock(project, fb, componentContext, _context.DeviceUId),
                                _ => throw new InvalidOperationException(),
                            }))),
                _ => ContinueSaga(),
                SagaFailure,
                _domainHandlers
                    .RegisterTransactionalHandler<ProgramAdded>(Handle)
                    .AddTransactionalHandler<FunctionAdded>(Handle, _domainHandlers)
                    .AddTransactionalHandler<FunctionBlockAdded>(Handle, _domainHandlers)
                    .AddTransactionalHandler<InvalidProgramAdded>(Handle, _domainHandlers)
                    .AddTransactionalHandler<InvalidFunctionAdded>(Handle, _domainHandlers)
                    .AddTransactionalHandler<InvalidFunctionBlockAdded>(Handle, _domainHandlers)));
    }

    /// <summary>
    /// Sends one verify command per opened component and continues once a reply has come back for
    /// each; the reply's content is ignored, and only its arrival signals the trigger.
    /// </summary>
    private Task VerifyAllPouComponents()
    {
        // With nothing opened there is no reply to wait for, so no trigger is created and the saga
        // continues at once.
        if (!_openedComponents.IsEmpty)
        {
            return Trigger
                .CreateByCount(
                    _openedComponents.Count(),
                    ContinueSaga)
                .Some()
                .Tap(trigger => _openedComponents.ForEach(pouComponent => Prelude
                    .Some()
                    .Map(_ => _returnAddress.CreateSingleMessageChannel<VerifyComponentResult>(_ => trigger.Signal()))
                    .Map(channel => _returnAddress.CreateHeader(channel))
                    .Tap(header => _messageBus.Send(
                        new VerifyComponentCommand(header, pouComponent.UniqueId, FindUrnBy(pouComponent.UniqueId))))))
                .Ignore();
        }

        return ContinueSaga();
    }

    /// <summary>
    /// Only components that failed to open are marked here. Components that opened but were
    /// rejected by the project were already marked by the invalid-added handlers during the add
    /// step. ContinueSaga follows the sends.
    /// </summary>
    private Task MarkUnavailableComponents()
    {
        return _unavailableComponents.ForEach(unavailable => _messageBus.Send(new MarkComponentAsUnavailableCommand(
                unavailable.ComponentUId,
                Resources.UnavailableComponentToolTipMessage,
                Resources.UnavailableComponentToolTipTitle)))
            .Then(ContinueSaga);
    }

    /// <summary>
    /// Completion is called here and in OnSagaFailed alike, so the context is completed whichever
    /// way the saga ends.
    /// </summary>
    protected override Task OnSagaCompleted()
    {
        return _context.Completion();
    }

    protected override Task OnSagaFailed()
    {
        return _context.Completion();
    }

    /// <summary>
    /// Returns the plugin URN of the context with the given component ID; SingleOrDefault throws if
    /// two contexts share that ID.
    /// </summary>
    private Urn FindUrnBy(Guid componentUId)
    {
        return _context.PouComponents
            .SingleOrDefault(pouContext => pouContext.ComponentUId == componentUId)
            .AsOption()
            .Map(pouContext => pouContext.Content.PluginUrn)
            .Unwrap();
    }

    /// <summary>
    /// Builds the domain program from the opened component's ID and name plus the context's
    /// content, target ID and file names, then executes AddProgram on the project. An exception
    /// from the add is caught and recorded as InvalidProgramAdded with the program's snapshot. One
    /// rejected component therefore doesn't abort the whole update, and its handler later marks it
    /// unavailable.
    /// </summary>
    private static Task AddProgram(Domain.Project.Project project, ProgramComponent openedComponent, PouComponentContext componentContext)
    {
        return Task
            .CompletedTask
            .Then(() => new Domain.Project.ProgramComponent(
                openedComponent.UniqueId,
                componentContext.Content,
                openedComponent.Name,
                componentContext.TargetComponentId,
                componentContext.FileNames))
            .Then(program => Prelude
                .TryCatch(() => project.Execute(new AddProgram(program)))
                .MatchError(ex => project.RecordEvent(new InvalidProgramAdded(program.CreateSnapshot(), ex))))
            .Ignore();
    }

    /// <summary>
    /// Works like AddProgram, but the add command carries the device ID and a failure is recorded
    /// as InvalidFunctionAdded.
    /// </summary>
    private static Task AddFunction(Domain.Project.Project project, FunctionComponent openedComponent, PouComponentContext componentContext, Guid deviceUId)
    {
        return Task
            .CompletedTask
            .Then(() => new Domain.Project.FunctionComponent(
                openedComponent.UniqueId,
                componentContext.Content,
                openedComponent.Name,
                componentContext.TargetComponentId,
                componentContext.FileNames))
            .Then(function => Prelude
                .TryCatch(() => project.Execute(new AddFunction(deviceUId, function)))
                .MatchError(ex => project.RecordEvent(new InvalidFunctionAdded(function.CreateSnapshot(), ex))))
            .Ignore();
    }

    /// <summary>
    /// Works like AddFunction for function blocks; a failure is recorded as
    /// InvalidFunctionBlockAdded.
    /// </summary>
    private static Task AddFunctionBlock(Domain.Project.Project project, FunctionBlockComponent openedComponent, PouComponentContext componentContext, Guid deviceUId)
    {
        return Task
            .CompletedTask
            .Then(() => new Domain.Project.FunctionBlockComponent(
                openedComponent.UniqueId,
                componentContext.Content,
                openedComponent.Name,
                componentContext.TargetComponentId,
                componentContext.FileNames))
            .Then(functionBlock => Prelude
                .TryCatch(() => project.Execute(new AddFunctionBlock(deviceUId, functionBlock)))
                .MatchError(ex => project.RecordEvent(new InvalidFunctionBlockAdded(functionBlock.CreateSnapshot(), ex))))
            .Ignore();
    }

    /// <summary>
    /// Announces the opened program, then sends ProgramStateChangedEvent carrying
    /// ev.HasLinksFromTasks. Peek passes the program through, so both messages use it and go out in
    /// that order. Display name and plugin URN come from EditorInfo here, not from Content as they
    /// do for functions.
    /// </summary>
    private Task Handle(ProgramAdded ev)
    {
        return ev.Program
            .AsTask()
            .Peek(program => _messageBus.Send(
                new ComponentOpenedEvent(
                    new ProjectTree.Messages.ProgramComponent(
                        program.UniqueId,
                        program.FileNames.ComponentName,
                        program.InstanceName,
                        program.EditorInfo.DisplayName,
                        program.EditorInfo.PluginUrn,
                        ev.Program.FileNames.GetFileNames().ToArray().ToImmutableArray()))))
            .Then(program => _messageBus.Send(
                new ProgramStateChangedEvent(
                    program.UniqueId,
                    ev.HasLinksFromTasks)));
    }

    /// <summary>
    /// Functions get only the opened announcement, with no state-change event.
    /// </summary>
    private Task Handle(FunctionAdded ev)
    {
        return _messageBus.Send(
            new ComponentOpenedEvent(
                new ProjectTree.Messages.FunctionComponent(
                    ev.UniqueId,
                    ev.FileNames.ComponentName,
                    ev.InstanceName,
                    ev.Content.DisplayName,
                    ev.Content.PluginUrn,
                    ev.FileNames.GetFileNames().ToArray().ToImmutableArray())));
    }

    private Task Handle(FunctionBlockAdded ev)
    {
        return _messageBus.Send(
            new ComponentOpenedEvent(
                new ProjectTree.Messages.FunctionBlockComponent(
                    ev.UniqueId,
                    ev.FileNames.ComponentName,
                    ev.InstanceName,
                    ev.Content.DisplayName,
                    ev.Content.PluginUrn,
                    ev.FileNames.GetFileNames().ToArray().ToImmutableArray())));
    }

    /// <summary>
    /// A program the project rejected is still described in full from its snapshot, but it is
    /// marked unavailable instead of being announced as opened.
    /// </summary>
    private Task Handle(InvalidProgramAdded ev)
    {
        return ev.Program
            .AsTask()
            .Then(program => MarkPouComponentAsUnavailable(new ProjectTree.Messages.ProgramComponent(
                program.UniqueId,
                program.FileNames.ComponentName,
                program.InstanceName,
                program.EditorInfo.DisplayName,
                program.EditorInfo.PluginUrn,
                ev.Program.FileNames.GetFileNames().ToArray().ToImmutableArray())));
    }

    /// <summary>
    /// Builds the function's description from its snapshot and marks it unavailable, the same way
    /// as for a rejected program.
    /// </summary>
    private Task Handle(InvalidFunctionAdded ev)
    {
        return ev.Function
            .AsTask()
            .Then(function => MarkPouComponentAsUnavailable(new ProjectTree.Messages.FunctionComponent(
                function.UniqueId,
                function.FileNames.ComponentName,
                function.InstanceName,
                function.Content.DisplayName,
                function.Content.PluginUrn,
                ev.Function.FileNames.GetFileNames().ToArray().ToImmutableArray())));
    }

    private Task Handle(InvalidFunctionBlockAdded ev)
    {
        return ev.FunctionBlock
            .AsTask()
            .Then(fb => MarkPouComponentAsUnavailable(new ProjectTree.Messages.FunctionBlockComponent(
                fb.UniqueId,
                fb.FileNames.ComponentName,
                fb.InstanceName,
                fb.Content.DisplayName,
                fb.Content.PluginUrn,
                ev.FunctionBlock.FileNames.GetFileNames().ToArray().ToImmutableArray())));
    }

    /// <summary>
    /// Uses the same tooltip resources as MarkUnavailableComponents, so parts that failed to open
    /// and parts the project rejected are flagged alike.
    /// </summary>
    private Task MarkPouComponentAsUnavailable(ProjectTree.Messages.ProjectComponent pouComponent)
    {
        return _messageBus.Send(new MarkComponentAsUnavailableCommand(
            pouComponent.UniqueId,
            Resources.UnavailableComponentToolTipMessage,
            Resources.UnavailableComponentToolTipTitle));
    }
}
