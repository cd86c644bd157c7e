// ProjectTree message contract: the command that asks the module to give a component a new instance name, in its editor plug-in and in the project.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public sealed class SyncComponentNameCommand : Command
{
    public SyncComponentNameCommand(ReturnAddressHeader<SyncComponentNameResult> header, Guid componentUId, string newName, Urn pluginUrn)
    {
        Header = header;
        ComponentUId = componentUId;
        NewName = newName;
        PluginUrn = pluginUrn;
    }

    public ReturnAddressHeader<SyncComponentNameResult> Header { get; }
    public Guid ComponentUId { get; }
    public string NewName { get; }
    public Urn PluginUrn { get; }
}
