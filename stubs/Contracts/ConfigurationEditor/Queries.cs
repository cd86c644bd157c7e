// Contract of the IDE's ConfigurationEditor module (the configurator of extension devices), written as a stand-in because the module's own assembly can't be had.
using MessageBus;
using MessageBus.MessageHeaders;

namespace ConfigurationEditor.Messages.Queries;

/// <summary>Asks the configurator for the tags of the device <see cref="CorrelationId"/>.</summary>
public sealed class GetTagMapQuery : Command
{
    public GetTagMapQuery(ReturnAddressHeader<GetTagMapResponse> header) => Header = header;

    public ReturnAddressHeader<GetTagMapResponse> Header { get; }
    public required Guid CorrelationId { get; init; }
}

public sealed class GetTagMapResponse
{
    public GetTagMapResponse(TagMap tagMap) => TagMap = tagMap;

    public TagMap TagMap { get; }
}
