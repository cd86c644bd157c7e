// ProjectTree message contract: the command that asks the module to import the tags of a configurator device into a Modbus slave device.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public sealed class ImportTagsCommand : Command
{
    public ImportTagsCommand(ReturnAddressHeader<ImportTagsResult> header, Guid tagsSourceComponentUId, Guid slaveDeviceComponentUId, Urn pluginUrn)
    {
        Header = header;
        TagsSourceComponentUId = tagsSourceComponentUId;
        SlaveDeviceComponentUId = slaveDeviceComponentUId;
        PluginUrn = pluginUrn;
    }

    public ReturnAddressHeader<ImportTagsResult> Header { get; }
    public Guid TagsSourceComponentUId { get; }
    public Guid SlaveDeviceComponentUId { get; }
    public Urn PluginUrn { get; }
}
