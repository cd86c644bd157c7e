/*
 * Turns a domain PouAdded event into a PouAddedEvent on the message bus, translating each
 * connectable component with Translator.To. An event with no connectable components throws
 * InvalidOperationException instead of being published.
 */
using System.Runtime.InteropServices;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Exceptions;
using MessageBus;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Messages.Events;
using FunctionalProgramming;

namespace ProjectTree.Application.ApplicationLayer
{
	internal class PouAddedEventHandler : IDomainEventHandler<PouAdded>
	{
		private readonly IMessageBus _messageBus;

		public PouAddedEventHandler(IMessageBus messageBus)
		{
			_messageBus = messageBus;
		}

		public Task Handle(PouAdded ev) =>
			Prelude.Some(ev.ConnectableComponents)
				.Where(connectable => connectable.Any())
				.Match(
					connectable => _messageBus.Send(new PouAddedEvent(
						ev.ComponentUId,
						ev.DeviceUId,
						ev.InstanceName,
						ImmutableCollectionsMarshal.AsImmutableArray(connectable
							.Select(Translator.To)
							.ToArray()))), 
					() => throw new InvalidOperationException());
	}
}
