/*
 * Applies a component rename first through the plugin step and then in the project model, and
 * answers the requester with success or failure. The project step runs ChangeComponentInstanceName
 * and turns the resulting domain events into published bus events. These are a name-changed event,
 * plus program state-change events when a program gains its first task link or loses its last one.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer.SyncComponentNameSaga;

internal sealed partial class SyncComponentNameService : Orchestrator
{
	private readonly CompletionHeader _completionHeader;
	private readonly IMessageBus _messageBus;
	private readonly SyncContext _context;
	private readonly IReturnAddress _returnAddress;
	private readonly IRepositoryAgent<Project> _projectRepository;
	private readonly IDomainHandlers _domainHandlers;

	public SyncComponentNameService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
		CompletionHeader completionHeader, IMessageBus messageBus, SyncContext context, IReturnAddress returnAddress,
		IRepositoryAgent<Project> projectRepository, IDomainHandlers domainHandlers
	) : base(errorHandler, logAgent)
	{
		_completionHeader = completionHeader;
		_messageBus = messageBus;
		_context = context;
		_returnAddress = returnAddress;
		_projectRepository = projectRepository;
		_domainHandlers = domainHandlers;
		// The plugin step is the pivot and the project step after it is repeatable, so a failed
		// project update goes to SagaFailure rather than to compensation.
		AddPivotingStep(nameof(SyncInPlugin), SyncInPlugin, dependency: null);
		AddRepeatableStep(nameof(SyncInProject), SyncInProject);
	}

	/// <summary>
	/// The plugin that owns the component is asked to take the new name; its files keep theirs. The
	/// reply comes back on a one-shot channel, and a failed one fails the saga before the project
	/// is touched.
	/// </summary>
	private Task SyncInPlugin()
	{
		return _messageBus.Send(new PluginsBridge.Messages.Commands.SyncComponentNameCommand(
			_returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<PluginsBridge.Messages.CommandResults.SyncComponentNameResult>(
				result => result.IsFailure ? SagaFailure() : ContinueSaga())),
			_context.ComponentUId,
			_context.PluginUrn,
			_context.NewName));
	}

	private Task SyncInProject()
	{
		return _projectRepository.Send(
			new UpdateProject(option =>
			{
				// Starting from a completed task places the Unwrap of the loaded project inside
				// the continuation chain.
				return Task.CompletedTask.Then(() => option.Unwrap())
					.Then(project => project.Execute(new ChangeComponentInstanceName(_context.ComponentUId, _context.NewName)));
			}, _ => ContinueSaga(), SagaFailure, _domainHandlers
				.RegisterTransactionalHandler<ComponentInstanceNameChanged>(ev =>
				{
					return _messageBus.Send(new ComponentInstanceNameChangedEvent(ev.ComponentUId,
						ev.InstanceName));
				})
				.AddTransactionalHandler<ProgramLinkedToAtLeastOneTask>(ev =>
				{
					// True marks a program that is now linked to at least one task; the handler
					// below sends false when it has no task left.
					return _messageBus.Send(new ProgramStateChangedEvent(ev.ProgramComponentUId, true));
				}, _domainHandlers)
				.AddTransactionalHandler<ProgramUnlinkedFromAllTasks>(ev =>
				{
					return _messageBus.Send(new ProgramStateChangedEvent(ev.ProgramComponentUId, false));
				}, _domainHandlers)));
	}

	protected override Task OnSagaCompleted()
	{
		// The result goes to the requester's channel from the context, and then the separately
		// passed completion header is completed.
		return _context.Header.ResultChannel.Send(SyncComponentNameResult.AsSuccess()).Then(() =>
			_completionHeader.Complete());
	}

	protected override Task OnSagaFailed()
	{
		return _context.Header.ResultChannel.Send(SyncComponentNameResult.AsFailure()).Then(() =>
			_completionHeader.Complete());
	}
}
