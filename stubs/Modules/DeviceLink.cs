/*
 * Stands in for the IDE's link to the controller (the DeviceCommunication module). No device is
 * reached: the files written to the device are stored in the device folder given to it (the host
 * takes it from a setting), each under its own name, replacing a file of that name.
 * Polling the device is only written to the log. The online-mode stand-in asks it which project
 * and revision the device holds, as the builder wrote them into the files.
 */
using DeviceCommunication.Messages.CommandResults;
using DeviceCommunication.Messages.Commands;

namespace Modules;

public sealed class DeviceLink : StandInEndPoint
{
    /// <param name="deviceFolder">Where the files written to the device are stored.</param>
    public DeviceLink(string deviceFolder, TextWriter? log)
        : base("device link", log, "DeviceCommunication.Messages.Commands")
    {
        DeviceFolder = deviceFolder ?? throw new ArgumentNullException(nameof(deviceFolder));
        Take<WriteProjectToDeviceCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"write {string.Join(", ", c.FileNames.Select(Path.GetFileName))} to the device",
            WriteProjectToDeviceResult.AsFailure(new IOException("The device did not take the project.")), () => Write(c))));
        RegisterCommandHandler<StartDevicePollingCommand>(c =>
        {
            Print($"polls the device at {c.IpAddress}:{c.Port} as {c.Login} ({c.TargetUId} {c.TargetVersion}, modification {c.ModificationId})");
            return Task.CompletedTask;
        });
    }

    public string DeviceFolder { get; }

    /// <summary>The project UId and revision that the file written last names; null when the device holds none.</summary>
    internal (string Project, string Revision)? StoredProject()
    {
        lock (Gate)
        {
            if (!Directory.Exists(DeviceFolder))
                return null;
            var last = new DirectoryInfo(DeviceFolder).GetFiles().MaxBy(file => file.LastWriteTimeUtc);
            if (last is null)
                return null;
            var lines = File.ReadAllLines(last.FullName);
            return ComponentFile.Get(lines, "project") is { } project && ComponentFile.Get(lines, "revision") is { } revision
                ? (project, revision)
                : null;
        }
    }

    private Outcome<WriteProjectToDeviceResult> Write(WriteProjectToDeviceCommand c)
    {
        if (c.FileNames.Length != c.Contents.Length)
            return Done(WriteProjectToDeviceResult.AsFailure(new InvalidDataException("Each file needs its content.")), "file names and contents differ");
        Directory.CreateDirectory(DeviceFolder);
        foreach (var (name, content) in c.FileNames.Zip(c.Contents))
            File.WriteAllBytes(Path.Combine(DeviceFolder, Path.GetFileName(name)), content.ToArray());
        return Done(WriteProjectToDeviceResult.AsSuccess(), $"stored in {DeviceFolder}");
    }
}
