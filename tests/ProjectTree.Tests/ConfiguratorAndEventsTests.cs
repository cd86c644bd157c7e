/*
 * Jobs 15 and 21 (the configurator's add-device request, connection settings applied, the plug-ins'
 * status events), driven through CompositionRoot as the example joins it (ModuleHost, with the
 * stand-ins of the IDE's other modules): a configurator device is added under a unique name, saved
 * and opened again, and a device the configurator refuses is not added; tags are imported from a
 * configurator device into a slave device's file, and an import from a device the project doesn't
 * hold fails; applied connection settings start polling the project's target; error, availability
 * and name-mismatch events reach the shell or come back as the module's events. What the shell
 * and the device link are sent is read from the stand-ins' log.
 */
using System.Text;
using System.Xml.Linq;
using ConfigurationEditor.Messages.Commands;
using ProjectTree.Application.Properties;
using ProjectTree.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;
using ProjectTree.Messages.ModbusMaster;

namespace ProjectTree.Tests;

public sealed class ConfiguratorAndEventsTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    private static readonly Version IdeVersion = new(1, 0);

    private readonly LogLines _log = new();
    private readonly ModuleHost _host;
    private readonly string _file = Path.Combine(Directory.CreateTempSubdirectory("projecttree-").FullName, "plant", "plant.ptproj");

    public ConfiguratorAndEventsTests() => _host = new ModuleHost(log: _log);

    private string Folder => Path.GetDirectoryName(_file)!;

    [Fact]
    public async Task A_requested_configurator_device_gets_a_unique_name_is_saved_and_opens_again()
    {
        await Create();

        _host.Configurator.RefuseNext(nameof(AddNewDeviceCommand));
        await _host.Configurator.PublishAddDeviceRequestCreated("Pump");
        var first = await AddDevice("Pump");
        var second = await AddDevice("Pump");

        Assert.Equal(["Pump", "Pump_1"], new[] { first.InstanceName, second.InstanceName });
        Assert.True(File.Exists(Path.Combine(Folder, "Devices", "Pump_1.cdev")));
        // The refused device left nothing in the project.
        Assert.Equal(["Devices/Pump.cdev", "Devices/Pump_1.cdev"],
            XDocument.Load(_file).Root!.Elements("ConfiguratorDevice").Select(d => d.Element("File")?.Value).Order(StringComparer.Ordinal));
        Assert.False((await _host.Ask<ResetResult>(h => new ResetCommand(h)))?.IsFailure);
        var from = _host.Events.Received.Count;
        Assert.False((await _host.Ask<OpenProjectFromFileResult>(h => new OpenProjectFromFileCommand(h, _file, IdeVersion)))?.IsFailure);
        await _host.Events.WaitFor<ProjectSavedEvent>(Timeout, from);
        Assert.Equal(["Pump", "Pump_1"], _host.Events.Received.Skip(from).OfType<ConfiguratorDeviceAddedEvent>().Select(e => e.InstanceName).Order());
    }

    [Fact]
    public async Task Importing_tags_writes_the_configurator_devices_tags_into_the_slave_devices_file()
    {
        var slave = await CreateWithSlaveDevice();
        var meter = await AddDevice("Meter");
        _host.Configurator.SetTags(meter.ComponentUId, "voltage", "current");

        var result = await _host.Ask<ImportTagsResult>(h => new ImportTagsCommand(h, meter.ComponentUId, slave.UniqueId, slave.PluginUrn));

        Assert.False(result?.IsFailure);
        var lines = File.ReadAllLines(Path.Combine(Folder, "Communications", "Slave.mbtcpdev"));
        Assert.Equal(["tag=voltage", "tag=current"], lines.Where(line => line.StartsWith("tag=")));
    }

    [Fact]
    public async Task Importing_from_a_configurator_device_the_project_does_not_hold_fails()
    {
        var slave = await CreateWithSlaveDevice();

        var result = await _host.Ask<ImportTagsResult>(h => new ImportTagsCommand(h, Guid.NewGuid(), slave.UniqueId, slave.PluginUrn));

        Assert.True(result?.IsFailure);
        Assert.DoesNotContain(File.ReadAllLines(Path.Combine(Folder, "Communications", "Slave.mbtcpdev")), line => line.StartsWith("tag="));
    }

    [Fact]
    public async Task Applied_connection_settings_start_polling_the_projects_target()
    {
        var device = await Create();

        await _host.Plugins.PublishConnectionSettingsApplied(device.ConnectionSettingsComponentUId, "admin", "secret", "127.0.0.1", "502");

        await _log.WaitFor("[device link] polls the device at 127.0.0.1:502 as admin (basic_controller 1.0.0, modification standard)", Timeout);
    }

    [Fact]
    public async Task Status_events_of_the_plug_ins_reach_the_shell_or_come_back_as_the_modules_events()
    {
        var uid = (await Create()).DeviceUId;

        await _host.Plugins.PublishComponentErrorDetected(uid);
        await _log.WaitFor($"[shell] {uid} marked with an error", Timeout);
        await _host.Plugins.PublishComponentErrorFixed(uid);
        await _log.WaitFor($"[shell] {uid} error mark cleared", Timeout);
        await _host.Plugins.PublishComponentBecameUnavailable(uid);
        await _log.WaitFor($"[shell] {uid} greyed out: {Resources.UnavailableComponentToolTipTitle} - {Resources.UnavailableComponentToolTipMessage}", Timeout);

        var from = _host.Events.Received.Count;
        await _host.Plugins.PublishNameMismatchWithFileNameDetected(uid, "Other");
        var detected = await _host.Events.WaitFor<NameMismatchWithFileNameDetectedEvent>(Timeout, from);
        Assert.Equal((uid, "Other"), (detected.ComponentUId, detected.ComponentName));
        await _host.Plugins.PublishNameMismatchWithFileNameFixed(uid);
        Assert.Equal(uid, (await _host.Events.WaitFor<NameMismatchWithFileNameFixedEvent>(Timeout, from)).ComponentUId);
    }

    private async Task<DeviceAddedEvent> Create()
    {
        await _host.Broker.Send(new LoadTargetsCommand());
        await _host.Events.WaitFor<TargetsLoadedEvent>(Timeout);
        var created = await _host.Ask<CreateNewProjectResult>(h =>
            new CreateNewProjectCommand(h, Guid.NewGuid(), "basic_controller", _file, "standard", "tests", IdeVersion));
        Assert.False(created?.IsFailure);
        return await _host.Events.WaitFor<DeviceAddedEvent>(Timeout);
    }

    /// <summary>A new project with a Modbus TCP master and its slave device "Slave".</summary>
    private async Task<SlaveDeviceComponent> CreateWithSlaveDevice()
    {
        var device = await Create();
        var parent = (await Announced<CommunicationsComponent>()).UniqueId;
        foreach (var (kind, name) in new[] { ("modbus_master_tcp", "Master"), ("modbus_slave_device", "Slave") })
        {
            var uid = Guid.NewGuid();
            Assert.False((await _host.Ask<AddNewComponentResult>(h => new AddNewComponentCommand(h, uid, device.DeviceUId, kind, name, parent)))?.IsFailure);
            parent = uid;
        }

        return await Announced<SlaveDeviceComponent>();
    }

    /// <summary>The first component of type <typeparamref name="T"/> that a ComponentAddedEvent announced.</summary>
    private async Task<T> Announced<T>() where T : ProjectComponent
    {
        for (var from = 0; ; )
        {
            var added = await _host.Events.WaitFor<ComponentAddedEvent>(Timeout, from);
            if (added.Component is T component)
                return component;
            from = _host.Events.Received.ToList().IndexOf(added) + 1;
        }
    }

    /// <summary>The configurator asks for a device; gives the device the module announced once the project was saved with it.</summary>
    private async Task<ConfiguratorDeviceAddedEvent> AddDevice(string name)
    {
        var from = _host.Events.Received.Count;
        await _host.Configurator.PublishAddDeviceRequestCreated(name);
        var added = await _host.Events.WaitFor<ConfiguratorDeviceAddedEvent>(Timeout, from);
        await _host.Events.WaitFor<ProjectSavedEvent>(Timeout, from);
        return added;
    }

    /// <summary>The lines the stand-ins write to their log, for waiting on what they were sent.</summary>
    internal sealed class LogLines : TextWriter
    {
        private readonly List<string> _lines = [];
        private TaskCompletionSource _written = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public override Encoding Encoding => Encoding.UTF8;

        public override void WriteLine(string? value)
        {
            lock (_lines)
            {
                _lines.Add(value ?? "");
                _written.SetResult();
                _written = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        /// <summary>Returns once <paramref name="line"/> was written; fails after the timeout.</summary>
        public async Task WaitFor(string line, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (true)
            {
                Task written;
                lock (_lines)
                {
                    if (_lines.Contains(line))
                        return;
                    written = _written.Task;
                }

                await written.WaitAsync(until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero);
            }
        }
    }
}
