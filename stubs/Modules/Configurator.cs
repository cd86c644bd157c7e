/*
 * Stands in for the IDE's configurator of extension devices (the ConfigurationEditor module). It
 * keeps each device in a file under the project folder, Devices/<name>.cdev (see ComponentFile:
 * kind, name, factory and one "tag=" line per tag), and holds the devices it created or
 * opened by their UId. A device's tag map is the text of its tags, one a line. The devices are
 * extension components: their URN carries the namespace identifier ExtensionNid, by which the
 * extensions bridge hands it their rename and roll back.
 */
using System.Collections.Immutable;
using ConfigurationEditor.Messages;
using ConfigurationEditor.Messages.CommandResults;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.Events;
using ConfigurationEditor.Messages.Queries;
using MessageBus;
using UniformResourceName;

namespace Modules;

public sealed class Configurator : StandInEndPoint
{
    /// <summary>The URN of the configurator's devices; its namespace identifier names the configurator as an extension.</summary>
    public static readonly Urn DeviceUrn = Urn.TryParse("urn:configurator:device", out var urn) ? urn : throw new InvalidOperationException();

    public static NamespaceIdentifier ExtensionNid => DeviceUrn.NamespaceIdentifier;

    private const string Extension = ".cdev";

    private readonly IMessageBus _bus;
    private readonly Dictionary<Guid, Device> _devices = [];

    /// <param name="bus">Where the configurator publishes its events (the host's broker).</param>
    public Configurator(IMessageBus bus, TextWriter? log)
        : base("configurator", log, "ConfigurationEditor.Messages.Commands", "ConfigurationEditor.Messages.Queries")
    {
        _bus = bus ?? throw new ArgumentNullException(nameof(bus));
        Take<AddNewDeviceCommand>(Handle);
        Take<RemoveDeviceCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"remove device {c.CorrelationId}", RemoveDeviceResult.AsFailure(), () => Remove(c.CorrelationId))));
        Take<OpenDeviceFromFileCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"open device {c.CorrelationId} from {string.Join(", ", c.FileNames)}", OpenDeviceFromFileResult.AsFailure(), () => Open(c))));
        Take<GetTagMapQuery>(c => c.Header.ResultChannel.Send(Answer(c,
            $"tags of device {c.CorrelationId}", new GetTagMapResponse(new TagMap(null!)), () => TagMapOf(c.CorrelationId))));
    }

    /// <summary>The user asks, in the configurator, for a new device named after <paramref name="deviceName"/>.</summary>
    public Task PublishAddDeviceRequestCreated(string deviceName)
    {
        Print($"publishes AddDeviceRequestCreatedEvent: a new {deviceName}");
        return _bus.Send(new AddDeviceRequestCreatedEvent(deviceName));
    }

    /// <summary>The user gives the device its tags (one a line of its tag map) and saves it.</summary>
    public void SetTags(Guid deviceUId, params string[] tags)
    {
        lock (Gate)
        {
            if (!_devices.TryGetValue(deviceUId, out var device) || !File.Exists(device.File))
                throw new InvalidOperationException($"The configurator holds no device {deviceUId}.");
            ComponentFile.Update(device.File, "tag", tags);
        }

        Print($"device {deviceUId} has the tags {string.Join(", ", tags)}");
    }

    /// <summary>Renames the device and its file; null when it holds no such device or the name is taken.</summary>
    internal ImmutableArray<string>? Rename(Guid deviceUId, string newName)
    {
        lock (Gate)
        {
            if (!_devices.TryGetValue(deviceUId, out var device) || !File.Exists(device.File))
                return null;
            var renamed = Path.Combine(Path.GetDirectoryName(device.File)!, newName + Path.GetExtension(device.File));
            if (renamed != device.File && File.Exists(renamed))
                return null;
            if (renamed != device.File)
                File.Move(device.File, renamed);
            ComponentFile.Update(renamed, "name", newName);
            device.Name = newName;
            device.File = renamed;
            return [renamed];
        }
    }

    /// <summary>Takes the device back as its file holds it; false when it holds no such device.</summary>
    internal bool Rollback(Guid deviceUId)
    {
        lock (Gate)
        {
            if (!_devices.TryGetValue(deviceUId, out var device) || !File.Exists(device.File))
                return false;
            device.Name = ComponentFile.Get(ComponentFile.Read(device.File), "name") ?? Path.GetFileNameWithoutExtension(device.File);
            return true;
        }
    }

    /// <summary>
    /// Creates the device's file and answers with it; a refused device is not made, so its answer
    /// names no file.
    /// </summary>
    private Task Handle(AddNewDeviceCommand c)
    {
        var file = Path.Combine(c.Path, "Devices", c.DeviceName + Extension);
        var made = Answer(c, $"new device \"{c.DeviceName}\" {c.CorrelationId}", false, () =>
        {
            ComponentFile.Write(file,
            [
                "# configurator device, kept by the configurator stand-in",
                "kind=configurator device",
                $"name={c.DeviceName}",
                $"factory={c.DeviceName}",
            ]);
            _devices[c.CorrelationId] = new Device(c.DeviceName, c.DeviceName, file);
            return Done(true, file);
        });
        return c.Header.ResultChannel.Send(new AddNewDeviceResult(c.CorrelationId, made ? [file] : [], DeviceUrn));
    }

    private Outcome<RemoveDeviceResult> Remove(Guid deviceUId)
    {
        if (!_devices.Remove(deviceUId, out var device))
            return Done(RemoveDeviceResult.AsFailure(), "holds no such device");
        if (File.Exists(device.File))
            File.Delete(device.File);
        return Done(RemoveDeviceResult.AsSuccess(), $"{device.File} deleted");
    }

    private Outcome<OpenDeviceFromFileResult> Open(OpenDeviceFromFileCommand c)
    {
        if (c.FileNames.IsDefaultOrEmpty || !File.Exists(c.FileNames[0]))
            return Done(OpenDeviceFromFileResult.AsFailure(), "file missing");
        var lines = ComponentFile.Read(c.FileNames[0]);
        var name = ComponentFile.Get(lines, "name") ?? Path.GetFileNameWithoutExtension(c.FileNames[0]);
        var device = new Device(name, ComponentFile.Get(lines, "factory") ?? name, c.FileNames[0]);
        _devices[c.CorrelationId] = device;
        return Done(OpenDeviceFromFileResult.AsSuccess(device.Name, device.Factory), $"\"{device.Name}\" ({device.Factory})");
    }

    /// <summary>The tags of a device it holds; for one it doesn't, a tag map without data.</summary>
    private Outcome<GetTagMapResponse> TagMapOf(Guid deviceUId)
    {
        if (!_devices.TryGetValue(deviceUId, out var device) || !File.Exists(device.File))
            return Done(new GetTagMapResponse(new TagMap(null!)), "holds no such device");
        var tags = ComponentFile.GetAll(ComponentFile.Read(device.File), "tag").ToList();
        return Done(new GetTagMapResponse(new TagMap(string.Join('\n', tags))), $"{tags.Count} tag(s)");
    }

    private sealed class Device(string name, string factory, string file)
    {
        public string Name { get; set; } = name;
        public string Factory { get; } = factory;
        public string File { get; set; } = file;
    }
}
