/*
 * Removes POU and task components from the project. Each of the two Handle overloads passes
 * RemoveComponent the component UId, the plugin URN and the command header. It also passes a
 * callback that executes the matching domain remove command with the device component UId, and a
 * handler registered with the domain handlers for the resulting removed event. When that domain
 * event is handled, the matching public event is sent on the message bus and the project is then
 * serialized, with a callback that publishes ProjectSavedEvent.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;
using System;
using System.Threading.Tasks;

namespace ProjectTree.Application.ApplicationLayer
{
	internal sealed partial class RemoveComponentService : BaseAgent
	{
		private readonly IMessageBus _messageBus;
		private readonly IDomainHandlers _domainHandlers;
		private readonly IReturnAddress _returnAddress;
		private readonly IRepositoryAgent<Project> _projectRepository;
		private readonly IAgent _projectSerializer;


		public RemoveComponentService(
			IAgent<Exception> errorHandler,
			IMessageBus messageBus,
			IReturnAddress returnAddress,
			IRepositoryAgent<Project> projectRepository,
			[InjectAgent(InjectingAgentType.Serializer)] IAgent projectSerializer,
			IDomainHandlers domainHandlers) : base(errorHandler)
		{
			_messageBus = messageBus;
			_returnAddress = returnAddress;
			_projectRepository = projectRepository;
			_projectSerializer = projectSerializer;
			_domainHandlers = domainHandlers;

			RegisterHandler<RemovePouComponent>(Handle);
			RegisterHandler<RemoveTaskComponent>(Handle);
		}

		private Task Handle(RemovePouComponent command)
		{
			// The domain-handler registration is an argument, so it is evaluated before
			// RemoveComponent runs, and every incoming command registers the PouComponentRemoved
			// handler again.
			return RemoveComponent(
				command.ComponentUId,
				command.PluginUrn,
				command.Header,
				project => project.Execute(new Domain.Project.Commands.RemovePouComponent(command.ComponentUId, command.DeviceComponentUId)),
				_domainHandlers.RegisterHandler<PouComponentRemoved>(HandlePouComponentRemoved));
		}

		private Task Handle(RemoveTaskComponent command)
		{
			return RemoveComponent(
				command.ComponentUId,
				command.PluginUrn,
				command.Header,
				project => project.Execute(new Domain.Project.Commands.RemoveTaskComponent(command.ComponentUId, command.DeviceComponentUId)),
				_domainHandlers.RegisterHandler<TaskComponentRemoved>(HandleTaskComponentRemoved));
		}

		private async Task HandlePouComponentRemoved(PouComponentRemoved ev)
		{
			// The public removal event is sent and awaited before the save is requested.
			await _messageBus.Send(new PouComponentRemovedEvent(ev.ComponentUId));
			await SendSerialize();
		}

		private async Task HandleTaskComponentRemoved(TaskComponentRemoved ev)
		{
			await _messageBus.Send(new TaskRemovedEvent(ev.ComponentUId));
			await SendSerialize();
		}

		private Task SendSerialize()
		{
			// The callback takes the project snapshot from the repository and forwards it to the
			// serializer, together with a continuation that sends ProjectSavedEvent.
			return _projectRepository.Send(new ProjectRepository.SerializeProject(snapshot =>
				_projectSerializer.Send(new ProjectSerializer.Serialize(snapshot, () => _messageBus.Send(new ProjectSavedEvent())))));
		}
	}
}
