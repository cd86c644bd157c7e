/*
 * Stands in for the IDE's online mode (the OnlineMode module), which shows the running controller.
 * It goes online only with a device that runs the project at the revision asked for: it asks the
 * device link which project and revision the device holds. A device without a project, or with
 * another project, is an error; the same project at another revision is a warning that the
 * project must be written to the device first.
 */
using OnlineMode.Messages.CommandResults;
using OnlineMode.Messages.Commands;

namespace Modules;

public sealed class OnlineModeModule : StandInEndPoint
{
    private const string Header = "Online mode";

    private readonly DeviceLink _deviceLink;

    public OnlineModeModule(DeviceLink deviceLink, TextWriter? log)
        : base("online mode", log, "OnlineMode.Messages.Commands")
    {
        _deviceLink = deviceLink ?? throw new ArgumentNullException(nameof(deviceLink));
        Take<EnableOnlineModeCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"go online with project {c.ProjectUId} at revision {c.Revision}",
            EnableOnlineModeResult.AsFailure(new ErrorData("The device did not answer.", Header, false)), () => Enable(c))));
    }

    private Outcome<EnableOnlineModeResult> Enable(EnableOnlineModeCommand c)
    {
        var error = _deviceLink.StoredProject() switch
        {
            null => new ErrorData("The device holds no project.", Header, false),
            var (project, _) when project != c.ProjectUId.ToString() => new ErrorData($"The device runs another project ({project}).", Header, false),
            var (_, revision) when revision != c.Revision =>
                new ErrorData($"The device runs revision {revision} of the project; write the project to the device first.", Header, true),
            _ => null,
        };
        return error is null
            ? Done(EnableOnlineModeResult.AsSuccess(), "online")
            : Done(EnableOnlineModeResult.AsFailure(error), error.Message);
    }
}
