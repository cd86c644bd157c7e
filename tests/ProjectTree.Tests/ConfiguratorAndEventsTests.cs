/*
 * The configurator's add-device request, connection settings applied and the plug-ins'
 * status events, driven through CompositionRoot as the example joins it (ModuleHost, with the
 * stand-ins of the IDE's other modules): a configurator device is added under a unique name, saved
 * and opened again, and a device the configurator refuses is not added; tags are imported from a
 * configurator device into a slave device's file, and an import from a device the project doesn't
 * hold fails; applied connection settings start polling the project's target; error, availability
 * and name-mismatch events reach the shell or come back as the module's events. What the shell
 * and the device link are sent is read from the stand-ins' log.
 */
using System.Xml.Linq;
using ConfigurationEditor.Messages.Commands;
using ProjectTree.Application.Properties;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;
using ProjectTree.Messages.ModbusMaster;

namespace ProjectTree.Tests;

public sealed class ConfiguratorAndEventsTests
{
    private readonly TestProject _project = new("plant");

    [Fact]
    public async Task A_requested_configurator_device_gets_a_unique_name_is_saved_and_opens_again()
    {
        await _project.Create();

        _project.Host.Configurator.RefuseNext(nameof(AddNewDeviceCommand));
        await _project.Host.Configurator.PublishAddDeviceRequestCreated("Pump");
        var first = await _project.AddDevice("Pump");
        var second = await _project.AddDevice("Pump");

        Assert.Equal(["Pump", "Pump_1"], new[] { first.InstanceName, second.InstanceName });
        Assert.True(File.Exists(Path.Combine(_project.Folder, "Devices", "Pump_1.cdev")));
        // The refused device left nothing in the project.
        Assert.Equal(["Devices/Pump.cdev", "Devices/Pump_1.cdev"],
            XDocument.Load(_project.FileName).Root!.Elements("ConfiguratorDevice").Select(d => d.Element("File")?.Value).Order(StringComparer.Ordinal));
        var from = await _project.Reopen();
        Assert.Equal(["Pump", "Pump_1"], _project.Host.Events.Received.Skip(from).OfType<ConfiguratorDeviceAddedEvent>().Select(e => e.InstanceName).Order());
    }

    [Fact]
    public async Task Importing_tags_writes_the_configurator_devices_tags_into_the_slave_devices_file()
    {
        var slave = await CreateWithSlaveDevice();
        var meter = await _project.AddDevice("Meter");
        _project.Host.Configurator.SetTags(meter.ComponentUId, "voltage", "current");

        var result = await _project.Host.Ask<ImportTagsResult>(h => new ImportTagsCommand(h, meter.ComponentUId, slave.UniqueId, slave.PluginUrn));

        Assert.False(result?.IsFailure);
        var lines = File.ReadAllLines(Path.Combine(_project.Folder, "Communications", "Slave.mbtcpdev"));
        Assert.Equal(["tag=voltage", "tag=current"], lines.Where(line => line.StartsWith("tag=")));
    }

    [Fact]
    public async Task Importing_from_a_configurator_device_the_project_does_not_hold_fails()
    {
        var slave = await CreateWithSlaveDevice();

        var result = await _project.Host.Ask<ImportTagsResult>(h => new ImportTagsCommand(h, Guid.NewGuid(), slave.UniqueId, slave.PluginUrn));

        Assert.True(result?.IsFailure);
        Assert.DoesNotContain(File.ReadAllLines(Path.Combine(_project.Folder, "Communications", "Slave.mbtcpdev")), line => line.StartsWith("tag="));
    }

    [Fact]
    public async Task Applied_connection_settings_start_polling_the_projects_target()
    {
        // With no project there is nothing to poll, and the commands after it still run.
        await _project.Host.Broker.Send(new PluginsBridge.Messages.Events.ConnectionSettingsAppliedEvent("admin", "secret", "127.0.0.1", "502", Guid.NewGuid()));
        var device = await _project.Create();

        await _project.Host.Plugins.PublishConnectionSettingsApplied(device.ConnectionSettingsComponentUId, "admin", "secret", "127.0.0.1", "502");

        await _project.Log.WaitFor("[device link] polls the device at 127.0.0.1:502 as admin (basic_controller 1.0.0, modification standard)");
    }

    [Fact]
    public async Task Status_events_of_the_plug_ins_reach_the_shell_or_come_back_as_the_modules_events()
    {
        var uid = (await _project.Create()).DeviceUId;

        await _project.Host.Plugins.PublishComponentErrorDetected(uid);
        await _project.Log.WaitFor($"[shell] {uid} marked with an error");
        await _project.Host.Plugins.PublishComponentErrorFixed(uid);
        await _project.Log.WaitFor($"[shell] {uid} error mark cleared");
        await _project.Host.Plugins.PublishComponentBecameUnavailable(uid);
        await _project.Log.WaitFor($"[shell] {uid} greyed out: {Resources.UnavailableComponentToolTipTitle} - {Resources.UnavailableComponentToolTipMessage}");

        var from = _project.Host.Events.Received.Count;
        await _project.Host.Plugins.PublishNameMismatchWithFileNameDetected(uid, "Other");
        var detected = await _project.WaitFor<NameMismatchWithFileNameDetectedEvent>(from);
        Assert.Equal((uid, "Other"), (detected.ComponentUId, detected.ComponentName));
        await _project.Host.Plugins.PublishNameMismatchWithFileNameFixed(uid);
        Assert.Equal(uid, (await _project.WaitFor<NameMismatchWithFileNameFixedEvent>(from)).ComponentUId);
    }

    /// <summary>A new project with a Modbus TCP master and its slave device "Slave".</summary>
    private async Task<SlaveDeviceComponent> CreateWithSlaveDevice()
    {
        await _project.Create();
        await _project.Add("modbus_slave_device", "Slave", await _project.Add("modbus_master_tcp", "Master", _project.Communications));
        return (SlaveDeviceComponent)(await _project.Find<ComponentAddedEvent>(0, e => e.Component is SlaveDeviceComponent)).Component;
    }
}
