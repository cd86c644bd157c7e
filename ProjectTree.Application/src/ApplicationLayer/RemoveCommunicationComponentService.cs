/*
 * Removes a communication component together with every component connected beneath it,
 * recursively. Handle loads the single project, throws InvalidOperationException when none comes
 * back, starts the cascade with no trigger and then completes the command header. A component with
 * children gets a Trigger created from its child count around its own childless removal, and that
 * trigger is passed to each child's cascade along with the unchanged device component UId. A
 * component without children is removed directly with whatever trigger it received. SendSerialize
 * gets a snapshot from the repository, passes it to the serializer and supplies a callback that
 * publishes ProjectSavedEvent.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;
using System;
using System.Linq;
using System.Threading.Tasks;
using UniformResourceName;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.Application.ApplicationLayer
{
	internal sealed partial class RemoveCommunicationComponentService : BaseAgent
	{
		private readonly IMessageBus _messageBus;
		private readonly IDomainHandlers _domainHandlers;
		private readonly IReturnAddress _returnAddress;
		private readonly IRepositoryAgent<Project> _projectRepository;
		private readonly IAgent _projectSerializer;

		public RemoveCommunicationComponentService(
			IAgent<Exception> errorHandler,
			IMessageBus messageBus,
			IReturnAddress returnAddress,
			IRepositoryAgent<Project> projectRepository,
			[InjectAgent(InjectingAgentType.Serializer)] IAgent projectSerializer,
			IDomainHandlers domainHandlers
		) : base(
			errorHandler)
		{
			_messageBus = messageBus;
			_returnAddress = returnAddress;
			_projectRepository = projectRepository;
			_projectSerializer = projectSerializer;
			_domainHandlers = domainHandlers;

			RegisterHandler<RemoveCommunicationComponent>(Handle);
		}

		private Task Handle(RemoveCommunicationComponent command)
		{
			return _projectRepository.Ask(ProjectRepository.LoadSingleProject.Instance)
				.AsOption()
				.OrElse(() => throw new InvalidOperationException())
				.Tap(project => RemoveCascade(command.ComponentUId, command.PluginUrn, command.DeviceComponentUId, project, None))
				.Tap(_ => command.Header.Complete());
		}

		private Task RemoveCascade(
			Guid componentUId,
			Urn pluginUrn,
			Guid deviceComponentUId,
			Project project,
			Option<Trigger> trigger)
		{
			// The child UIds are copied into an array once, so the count given to the trigger
			// equals the number of child cascades started. For example, three connected children
			// give a trigger with count 3 and three RemoveCascade calls. Each call looks up its
			// child's plugin URN in the component editor info and throws if none is found.
			return Some(project.FindConnectedComponentUIdsBy(componentUId).ToArray())
				.AsTask()
				.IfElse(children => children.Length > 0,
					childrenUids => Some(
									Trigger.CreateByCount(childrenUids.Length,
										() => RemoveCommunicationComponentWithoutChildren(componentUId, pluginUrn, deviceComponentUId, trigger)))
								.Tap(t => childrenUids.ForEach(childId =>
									RemoveCascade(childId, project.FindComponentEditorInfo(childId)
										.GetOrElse(() => throw new InvalidOperationException()).PluginUrn, deviceComponentUId, project, t)))
								.Ignore(),
					_ => RemoveCommunicationComponentWithoutChildren(componentUId, pluginUrn, deviceComponentUId, trigger))
				.Ignore();
		}

		private Task SendSerialize()
		{
			return _projectRepository.Send(new ProjectRepository.SerializeProject(snapshot =>
				_projectSerializer.Send(new ProjectSerializer.Serialize(snapshot, () => _messageBus.Send(new ProjectSavedEvent())))));
		}
	}
}
