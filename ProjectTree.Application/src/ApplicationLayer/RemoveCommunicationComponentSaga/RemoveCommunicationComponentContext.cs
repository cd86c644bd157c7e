/*
 * Carries the inputs for removing one communication component in an immutable struct: the UIds of
 * the component and its device, the plugin URN, the completion header and the channel that
 * receives the RemoveComponentResult reply.
 */
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.RemoveCommunicationComponentSaga;

public readonly struct RemoveCommunicationComponentContext
{
	public RemoveCommunicationComponentContext(Guid componentUId, CompletionHeader header,
		Urn pluginUrn, Guid deviceComponentUId,
		IMessageChannel<RemoveComponentResult> returnChannel)
	{
		ComponentUId = componentUId;
		Header = header;
		PluginUrn = pluginUrn;
		DeviceComponentUId = deviceComponentUId;
		ReturnChannel = returnChannel;
	}

	public Guid ComponentUId { get; }
	public CompletionHeader Header { get; }
	public Urn PluginUrn { get; }
	public Guid DeviceComponentUId { get; }
	public IMessageChannel<RemoveComponentResult> ReturnChannel { get; }
}
