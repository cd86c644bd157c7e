/*
 * Removes one program link from a task as a saga that works on the project model first, then the
 * plugin, then publishes events and reopens the task's component editor. The project step records
 * the task editor's plugin URN and, through domain-event handlers, the task name and the UId of a
 * program left with no tasks. Later steps read these Option fields with Unwrap, so they depend on
 * the project step having run first. A failed plugin reply compensates by linking the program to
 * the task again. Every ending sends a RemoveComponentResult on the context's return channel and
 * then completes the context header.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using JalmenexAlta.Messages.Commands;
using JalmenexAlta.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Events;
using UniformResourceName;
using RemoveComponentResult = ProjectTree.Messages.CommandResults.RemoveComponentResult;

namespace ProjectTree.Application.ApplicationLayer.UnlinkProgramFromTaskSaga;

internal sealed class UnlinkProgramFromTaskOrchestrator : Orchestrator
{
	private readonly IRepositoryAgent<Project> _projectRepository;
	private readonly IDomainHandlers _domainHandlers;
	private readonly UnlinkProgramFromTaskContext _context;
	private readonly IMessageBus _messageBus;
	private readonly IReturnAddress _returnAddress;
	/// <summary>
	/// Filled by UnlinkProgramFromProject and read by the plugin and editor steps; it stays empty
	/// until the project step has loaded the project.
	/// </summary>
	private Option<Urn> _taskEditorUrn;
	private Option<string> _taskName;
	private Option<Guid> _programUnlinkedFromAllTasksUId;

	public UnlinkProgramFromTaskOrchestrator(
		IAgent<Exception> errorHandler,
		IAgent<LogMessage> logAgent,
		IMessageBus messageBus,
		IReturnAddress returnAddress,
		IRepositoryAgent<Project> projectRepository,
		IDomainHandlers domainHandlers,
		UnlinkProgramFromTaskContext context) : base(errorHandler, logAgent)
	{
		_messageBus = messageBus;
		_returnAddress = returnAddress;
		_projectRepository = projectRepository;
		_domainHandlers = domainHandlers;
		_context = context;

		// Registration order sets the sequence: the project change has a rollback, the plugin call
		// is registered without one, and the notification and editor steps are registered as
		// repeatable.
		AddCompensableStep(nameof(UnlinkProgramFromProject), UnlinkProgramFromProject,
			RollbackUnlinkProgramFromProject);
		AddPivotingStep(nameof(UnlinkProgramFromPlugin), UnlinkProgramFromPlugin, dependency: null);
		AddRepeatableStep(nameof(NotifyAboutProgramUnlinked), NotifyAboutProgramUnlinked);
		AddRepeatableStep(nameof(OpenComponentEditor), OpenComponentEditor);
	}

	private Task UnlinkProgramFromProject()
	{
		return _projectRepository.Send(new UpdateProject(option =>
		{
			return option.Unwrap().AsTask()
				.Peek(project =>
				{
					// Read before the unlink command executes, so the editor URN comes from the
					// project state that still holds the link.
					_taskEditorUrn = project.FindComponentEditorInfo(_context.TaskComponentUId).Unwrap().PluginUrn;
				})
				.Then(project =>
				{
					project.Execute(new UnlinkProgramFromTask(_context.TaskComponentUId,
						new ProgramLink(_context.ProgramInstanceName, _context.ProgramExecutionOrder)));
				});
		}, _ =>
		{
			return ContinueSaga();
		}, CompensateSaga, _domainHandlers
			.RegisterTransactionalHandler<ProgramUnLinkedFromTask>(ev =>
			{
				// The task name arrives only through this domain event, and
				// NotifyAboutProgramUnlinked needs it later.
				_taskName = ev.TaskName;
			})
			.AddTransactionalHandler<ProgramUnlinkedFromAllTasks>(Handle(), _domainHandlers)
		));
	}

	private Task RollbackUnlinkProgramFromProject()
	{
		return _projectRepository.Send(new UpdateProject(project =>
		{
			return project.Unwrap().AsTask().Then(c =>
			{
				// Restores exactly the link that was removed, with the same instance name and
				// execution order; if this update fails, the saga reports a critical compensation
				// failure instead of compensating.
				c.Execute(new LinkProgramsToTask(_context.TaskComponentUId,
					[new ProgramLink(_context.ProgramInstanceName,
						_context.ProgramExecutionOrder)]));
			});
		}, _ => { return CompensateSaga(); }, CriticalCompensationFailure, null));
	}

	private Task UnlinkProgramFromPlugin()
	{
		return _messageBus.Send(new UnlinkProgramFromTaskCommand(_returnAddress
				.CreateHeader(_returnAddress
					.CreateSingleMessageChannel<UnlinkProgramFromTaskResult>(r =>
					{
						// A failure result from the plugin starts compensation, which links the
						// program to the task again in the project model.
						return r.IsFailure ? CompensateSaga() : ContinueSaga();
					})), _context.TaskComponentUId, _context.ProgramExecutionOrder,
			_taskEditorUrn.Unwrap(), _context.ProgramInstanceName));
	}

	private Task NotifyAboutProgramUnlinked()
	{
		return _messageBus
			.Send(new ProgramUnlinkedFromTaskEvent(_context.TaskComponentUId,
				_context.ProgramInstanceName, _context.ProgramExecutionOrder,
				_taskName.Unwrap()))
			.Then(() =>
			{
				// Tap acts on the program UId stored by the ProgramUnlinkedFromAllTasks handler,
				// and the state-change event carries false for that program.
				return _programUnlinkedFromAllTasksUId.Tap(guid =>
				{
					return _messageBus.Send(new ProgramStateChangedEvent(guid, false));
				});
			})
			.Then(ContinueSaga);
	}

	private Task OpenComponentEditor()
	{
		return _returnAddress.CreateSingleMessageChannel<OpenComponentEditorTabResult>(_ =>
			{
				// Any reply, whatever its content, lets the saga continue.
				return ContinueSaga();
			}).Some().Tap(returnChannel => _messageBus.Send(new OpenComponentEditorTabCommand(returnChannel,
				_taskEditorUrn.Unwrap(), _context.TaskComponentUId
			)));
	}

	protected override Task OnSagaCompleted()
	{
		// Success replies with false, while every failed or compensated ending replies with true;
		// each ending completes the header after the reply is sent.
		return _context.ReturnChannel.Send(new RemoveComponentResult(false)).Then(() => _context.Header.Complete());
	}

	protected override Task OnSagaFailed()
	{
		return _context.ReturnChannel.Send(new RemoveComponentResult(true)).Then(() => _context.Header.Complete());
	}

	protected override Task OnSagaCompensated()
	{
		return _context.ReturnChannel.Send(new RemoveComponentResult(true)).Then(() => _context.Header.Complete());
	}

	protected override Task OnCompensationFailed(string stepName)
	{
		return _context.ReturnChannel.Send(new RemoveComponentResult(true)).Then(() => _context.Header.Complete());
	}

	private Action<ProgramUnlinkedFromAllTasks> Handle()
	{
		return ev =>
		{
			_programUnlinkedFromAllTasksUId = ev.ProgramComponentUId;
		};
	}
}
