/*
 * Handles a ProgramUnlinkedFromTask message by asking the project repository to update its
 * project. The program link, identified by program name and execution order, is removed from the
 * task component, and a ProgramUnlinkedFromTaskEvent carrying the same three values is then sent
 * on the message bus. If the repository supplies no project, the update throws
 * InvalidOperationException.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;
using System;
using System.Threading.Tasks;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.Application.ApplicationLayer
{
	internal sealed class ProgramUnlinkedFromTaskEventHandler : BaseAgent<ProgramUnlinkedFromTask>
	{
		private readonly IRepositoryAgent<Project> _projectRepository;
		private readonly IMessageBus _messageBus;
		private readonly IAgent<Exception> _errorHandler;

		public ProgramUnlinkedFromTaskEventHandler(
			IAgent<Exception> errorHandler,
			IAgent<LogMessage> logAgent,
			IMessageBus messageBus,
			IRepositoryAgent<Project> projectRepository
		) : base(
			errorHandler,
			logAgent: logAgent)
		{
			_errorHandler = errorHandler;
			_messageBus = messageBus;
			_projectRepository = projectRepository;

			RegisterHandler<ProgramUnlinkedFromTask>(Handle);
		}

		private Task Handle(ProgramUnlinkedFromTask e)
		{
			// The update callback receives the project as an option. Both steps run inside that
			// callback, and the event is sent only after the UnlinkProgramFromTask command has
			// been executed on the project.
			return _projectRepository.Send(
				new UpdateProject(projectO => projectO.AsTask()
					.Match(
						p => Some(p)
							.Tap(pr => pr.Execute(new UnlinkProgramFromTask(e.TaskComponentUId, new ProgramLink(e.ProgramName, e.ProgramExecutionOrder))))
							.Tap(c => _messageBus.Send(new ProgramUnlinkedFromTaskEvent(e.TaskComponentUId, e.ProgramName, e.ProgramExecutionOrder))),
						() => throw new InvalidOperationException())));
		}
	}
}
