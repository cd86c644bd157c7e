/*
 * Holds one rename request immutably; the constructor is public but the getters are internal, so
 * other assemblies can build a context but cannot read it back. The header's ResultChannel
 * receives the SyncComponentNameResult reply.
 */
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Application.ApplicationLayer.SyncComponentNameSaga;

public readonly struct SyncContext
{
	public SyncContext(Guid componentUId, string newName, UniformResourceName.Urn pluginUrn,
		MessageBus.MessageHeaders.ReturnAddressHeader<SyncComponentNameResult> header)
	{
		ComponentUId = componentUId;
		NewName = newName;
		PluginUrn = pluginUrn;
		Header = header;
	}
    
	internal Guid ComponentUId { get; }
	internal string NewName { get; }
	internal UniformResourceName.Urn PluginUrn { get; }
	internal MessageBus.MessageHeaders.ReturnAddressHeader<SyncComponentNameResult> Header { get; }
}
