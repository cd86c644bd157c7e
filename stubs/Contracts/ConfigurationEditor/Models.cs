// Contract of the IDE's ConfigurationEditor module (the configurator of extension devices), written as a stand-in because the module's own assembly can't be had.
namespace ConfigurationEditor.Messages;

/// <summary>The tags of a configurator device, in the text form the slave-device plug-ins read.</summary>
public sealed class TagMap
{
    public TagMap(string data) => Data = data;

    public string Data { get; }
}
