// Contract of the IDE's OnlineMode module (the online view of the running controller), written as a stand-in because the module's own assembly can't be had.
using MessageBus;
using MessageBus.MessageHeaders;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Messages.Commands;

/// <summary>Asks to switch to online mode with the device running the project at <see cref="Revision"/>.</summary>
public sealed class EnableOnlineModeCommand : Command
{
    public EnableOnlineModeCommand(ReturnAddressHeader<EnableOnlineModeResult> header, Guid projectUId, string revision)
    {
        Header = header;
        ProjectUId = projectUId;
        Revision = revision;
    }

    public ReturnAddressHeader<EnableOnlineModeResult> Header { get; }
    public Guid ProjectUId { get; }
    public string Revision { get; }
}
