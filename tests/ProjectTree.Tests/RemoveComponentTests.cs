/*
 * Removing components, driven through CompositionRoot as the example joins it (ModuleHost, with the
 * stand-ins of the IDE's other modules): removed POUs, tasks and configurator devices are announced
 * and gone after a reopen, a task's programs left without a task are reported inactive; a Modbus
 * master goes after its slaves, and a slave's UARTs before it, ending a UART clash; a removal the
 * plug-in agrees to but the project can't make, and one the other modules refuse, fail and change
 * nothing.
 */
using MessageBus;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;
using UniformResourceName;

namespace ProjectTree.Tests;

/// <summary>
/// Drives component removal end to end through the project's ModuleHost and reads the outcome from
/// recorded events, files in the project folder and a reopen. Each test creates the project, adds
/// components through the helpers at the bottom, records the event count as a start index, removes
/// something, then waits for events from that index. Every removal command here needs the plug-in
/// URN a component was announced with, which UrnOf finds among the recorded events. The failure
/// tests compare the project file from a save before and after the refused removal, so any change
/// to the project would show up as different text.
/// </summary>
public sealed class RemoveComponentTests
{
    private readonly TestProject _project = new("r");

    [Fact]
    public async Task Removed_pous_and_tasks_are_announced_and_gone_after_a_reopen()
    {
        await _project.Create();
        var main = await Add("program", "Main", _project.Pous);
        var aux = await Add("program", "Aux", _project.Pous);
        var fast = await Add("cyclic_task", "Fast", _project.TaskManager);
        // Links Main to Fast at order 0, so that removing Fast later leaves Main without a task.
        Assert.False((await _project.Link(fast, (0, "Main")))?.IsFailure);

        // Counting events before each step lets WaitFor find only events raised by that step, not
        // those left over from the adds.
        var from = _project.Host.Events.Received.Count;
        Assert.False((await RemovePou(aux))?.IsFailure);
        Assert.Equal(aux, (await _project.WaitFor<ComponentRemovedEvent>(from)).ComponentUId);
        from = _project.Host.Events.Received.Count;
        Assert.False((await _project.Host.Ask<RemoveComponentResult>(h => new RemoveTaskComponentCommand(h, fast, _project.Device, UrnOf(fast))))?.IsFailure);

        Assert.Equal(fast, (await _project.WaitFor<ComponentRemovedEvent>(from)).ComponentUId);
        // Main was linked only by Fast, so the task's removal makes it inactive; this event is
        // sought from the same start index as the removal.
        var inactive = await _project.WaitFor<ProgramStateChangedEvent>(from);
        Assert.Equal((main, false), (inactive.ProgramComponentUId, inactive.IsActive));
        Assert.False(File.Exists(Path.Combine(_project.Folder, "POUs", "Aux.prg")));
        Assert.False(File.Exists(Path.Combine(_project.Folder, "Tasks", "Fast.task")));
        // After a reset and open only Main is opened again, showing that Aux and Fast left the
        // project file.
        Assert.Equal(["Main"], _project.EventsFrom(await _project.Reopen()).OfType<ComponentOpeningStartedEvent>().Select(e => e.Name));
    }

    [Fact]
    public async Task A_removed_configurator_device_is_announced_and_gone_after_a_reopen()
    {
        await _project.Create();
        var sensor = (await _project.AddDevice("Sensor")).ComponentUId;
        await _project.AddDevice("Valve");
        var from = _project.Host.Events.Received.Count;

        Assert.False((await RemoveDevice(sensor))?.IsFailure);

        Assert.Equal(sensor, (await _project.WaitFor<ComponentRemovedEvent>(from)).ComponentUId);
        Assert.False(File.Exists(Path.Combine(_project.Folder, "Devices", "Sensor.cdev")));
        // The reopen announces configurator devices by instance name, and Sensor must no longer be
        // among them.
        Assert.Equal(["Valve"], _project.EventsFrom(await _project.Reopen()).OfType<ConfiguratorDeviceAddedEvent>().Select(e => e.InstanceName));
    }

    [Fact]
    public async Task Communication_components_go_after_their_children_and_a_uart_clash_ends()
    {
        await _project.Create();
        var master = await Add("modbus_master_tcp", "Master", _project.Communications);
        // Two slave devices sit under the master, and both must be removed before it.
        var meters = new[] { await Add("modbus_slave_device", "Meter1", master), await Add("modbus_slave_device", "Meter2", master) };
        var first = await Add("uart_1", "First", await Add("modbus_slave", "Slave1", _project.Communications));
        var slave = await Add("modbus_slave", "Slave2", _project.Communications);
        var children = new[] { await Add("uart_1", "Second", slave), await Add("tcp_server", "Server", slave) };
        // The uart_1 interfaces of Slave1 and Slave2 clash; the detection has to be seen first so
        // that its fix can be checked after the removal.
        await _project.WaitFor<MultipleUartUsageDetectedEvent>();

        var gone = (await RemoveCommunication(master)).OfType<CommunicationComponentRemovedEvent>().Select(e => e.ComponentUId).ToList();
        // The two slaves may go in either order, so the first two UIds are sorted, but the
        // master's removal must come third and last.
        Assert.Equal([.. meters.Order(), master], [.. gone.Take(2).Order(), .. gone.Skip(2)]);
        var removed = await RemoveCommunication(slave);
        Assert.Equal(children.Order(), removed.OfType<CommunicationInterfaceRemovedEvent>().Select(e => e.ComponentUId).Order());
        // With Second gone, First is the only UART user left, so the fix event names First.
        Assert.Equal(first, Assert.Single(removed.OfType<MultipleUartUsageFixedEvent>()).ComponentUId);
        // The save may come last, so it is skipped; the slave's own removal must be the last
        // remaining event, after its interfaces.
        Assert.Equal(slave, Assert.IsType<CommunicationComponentRemovedEvent>(removed.Last(e => e is not ProjectSavedEvent)).ComponentUId);
        Assert.Equal(["First", "Slave1"], _project.EventsFrom(await _project.Reopen()).OfType<ComponentOpeningStartedEvent>().Select(e => e.Name).Order());
    }

    [Fact]
    public async Task A_removal_the_project_can_not_make_fails_and_changes_nothing()
    {
        await _project.Create();
        await Add("program", "Main", _project.Pous);
        var fast = await Add("cyclic_task", "Fast", _project.TaskManager);
        await _project.Save();
        // This text is the baseline that the save after the failed removal must reproduce exactly.
        var saved = File.ReadAllText(_project.FileName);
        var from = _project.Host.Events.Received.Count;

        // The plug-in holds the task and removes it; the project holds no POU under its UId.
        Assert.True((await RemovePou(fast))?.IsFailure);

        // Saving again writes the project as it now stands; equal text shows the failed removal
        // left it unchanged.
        await _project.Save();
        Assert.Equal(saved, File.ReadAllText(_project.FileName));
        Assert.DoesNotContain(_project.Host.Events.Received.Skip(from), e => e is ComponentRemovedEvent);
    }

    [Fact]
    public async Task Removals_the_plug_in_or_the_configurator_refuse_fail_and_change_nothing()
    {
        await _project.Create();
        var main = await Add("program", "Main", _project.Pous);
        var sensor = (await _project.AddDevice("Sensor")).ComponentUId;
        await _project.Save();
        var saved = File.ReadAllText(_project.FileName);
        var from = _project.Host.Events.Received.Count;

        _project.Host.Plugins.RefuseNext("RemoveComponentCommand");
        Assert.True((await RemovePou(main))?.IsFailure);
        _project.Host.Configurator.RefuseNext("RemoveDeviceCommand");
        Assert.True((await RemoveDevice(sensor))?.IsFailure);

        await _project.Save();
        Assert.Equal(saved, File.ReadAllText(_project.FileName));
        Assert.DoesNotContain(_project.Host.Events.Received.Skip(from), e => e is ComponentRemovedEvent);
        // The components' files must also still be on disk.
        Assert.True(File.Exists(Path.Combine(_project.Folder, "POUs", "Main.prg")));
        Assert.True(File.Exists(Path.Combine(_project.Folder, "Devices", "Sensor.cdev")));
    }

    /// <summary>Adds the component, which must succeed, and gives its UId once the project was saved with it.</summary>
    private async Task<Guid> Add(string kind, string name, Guid parent)
    {
        // Counted before the add, so the save waited for is the one that followed this add.
        var from = _project.Host.Events.Received.Count;
        var uid = await _project.Add(kind, name, parent);
        await _project.WaitFor<ProjectSavedEvent>(from);
        return uid;
    }

    /// <summary>The URN the component was announced with (PouComponentAddedEvent, ComponentAddedEvent, ConfiguratorDeviceAddedEvent).</summary>
    private Urn UrnOf(Guid uid) =>
        _project.Host.Events.Received.Select(e => e is ComponentAddedEvent added ? (object)added.Component : e)
            .Where(o => o.GetType().GetProperty("ComponentUId")?.GetValue(o) as Guid? == uid || o.GetType().GetProperty("UniqueId")?.GetValue(o) as Guid? == uid)
            .Select(o => o.GetType().GetProperty("PluginUrn")?.GetValue(o)).OfType<Urn>().First();

    /// <summary>
    /// The POU removal carries the project's device UId along with the URN the component was
    /// announced with.
    /// </summary>
    private Task<RemoveComponentResult?> RemovePou(Guid uid) =>
        _project.Host.Ask<RemoveComponentResult>(h => new RemovePouComponentCommand(h, uid, _project.Device, UrnOf(uid)));

    /// <summary>
    /// A configurator device is removed by UId and URN alone, without the device UId.
    /// </summary>
    private Task<RemoveComponentResult?> RemoveDevice(Guid uid) =>
        _project.Host.Ask<RemoveComponentResult>(h => new RemoveConfiguratorDeviceCommand(h, uid, UrnOf(uid)));

    /// <summary>Removes the component, which must succeed; gives the events up to the save that followed.</summary>
    private async Task<List<Event>> RemoveCommunication(Guid uid)
    {
        var from = _project.Host.Events.Received.Count;
        // This command takes the device UId after the URN, unlike the POU and task commands.
        Assert.False((await _project.Host.Ask<RemoveComponentResult>(h => new RemoveCommunicationComponentCommand(h, uid, UrnOf(uid), _project.Device)))?.IsFailure);
        await _project.WaitFor<ProjectSavedEvent>(from);
        // Every event from the start index is returned, other modules' events included, so callers
        // filter by type.
        return [.. _project.Host.Events.Received.Skip(from)];
    }
}
