/*
 * Jobs 6, 7 and 8, driven through CompositionRoot as the example joins it (ModuleHost, with the
 * stand-ins of the IDE's other modules): removed POUs, tasks and configurator devices are announced
 * and gone after a reopen, a task's programs left without a task are reported inactive; a Modbus
 * master goes after its slaves, and a slave's UARTs before it, ending a UART clash; a removal the
 * plug-in agrees to but the project can't make, and one the other modules refuse, fail and change
 * nothing.
 */
using MessageBus;
using ProjectTree.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;
using UniformResourceName;

namespace ProjectTree.Tests;

public sealed class RemoveComponentTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    private static readonly Version IdeVersion = new(1, 0);

    private readonly ModuleHost _host = new();
    private readonly string _file = Path.Combine(Directory.CreateTempSubdirectory("projecttree-").FullName, "r", "r.ptproj");
    private Guid _device, _pous, _taskManager, _communications;

    private string Folder => Path.GetDirectoryName(_file)!;

    [Fact]
    public async Task Removed_pous_and_tasks_are_announced_and_gone_after_a_reopen()
    {
        await Create();
        var main = await Add("program", "Main", _pous);
        var aux = await Add("program", "Aux", _pous);
        var fast = await Add("cyclic_task", "Fast", _taskManager);
        Assert.False((await _host.Ask<AddProgramLinksToTaskResult>(h => new AddProgramLinksToTaskCommand(h, fast, [0], ["Main"])))?.IsFailure);

        var from = _host.Events.Received.Count;
        Assert.False((await RemovePou(aux))?.IsFailure);
        Assert.Equal(aux, (await _host.Events.WaitFor<ComponentRemovedEvent>(Timeout, from)).ComponentUId);
        from = _host.Events.Received.Count;
        Assert.False((await _host.Ask<RemoveComponentResult>(h => new RemoveTaskComponentCommand(h, fast, _device, UrnOf(fast))))?.IsFailure);

        Assert.Equal(fast, (await _host.Events.WaitFor<ComponentRemovedEvent>(Timeout, from)).ComponentUId);
        var inactive = await _host.Events.WaitFor<ProgramStateChangedEvent>(Timeout, from);
        Assert.Equal((main, false), (inactive.ProgramComponentUId, inactive.IsActive));
        Assert.False(File.Exists(Path.Combine(Folder, "POUs", "Aux.prg")));
        Assert.False(File.Exists(Path.Combine(Folder, "Tasks", "Fast.task")));
        Assert.Equal(["Main"], (await Reopen()).OfType<ComponentOpeningStartedEvent>().Select(e => e.Name));
    }

    [Fact]
    public async Task A_removed_configurator_device_is_announced_and_gone_after_a_reopen()
    {
        await Create();
        var sensor = await AddDevice("Sensor");
        await AddDevice("Valve");
        var from = _host.Events.Received.Count;

        Assert.False((await RemoveDevice(sensor))?.IsFailure);

        Assert.Equal(sensor, (await _host.Events.WaitFor<ComponentRemovedEvent>(Timeout, from)).ComponentUId);
        Assert.False(File.Exists(Path.Combine(Folder, "Devices", "Sensor.cdev")));
        Assert.Equal(["Valve"], (await Reopen()).OfType<ConfiguratorDeviceAddedEvent>().Select(e => e.InstanceName));
    }

    [Fact]
    public async Task Communication_components_go_after_their_children_and_a_uart_clash_ends()
    {
        await Create();
        var master = await Add("modbus_master_tcp", "Master", _communications);
        var meters = new[] { await Add("modbus_slave_device", "Meter1", master), await Add("modbus_slave_device", "Meter2", master) };
        var first = await Add("uart_1", "First", await Add("modbus_slave", "Slave1", _communications));
        var slave = await Add("modbus_slave", "Slave2", _communications);
        var children = new[] { await Add("uart_1", "Second", slave), await Add("tcp_server", "Server", slave) };
        await _host.Events.WaitFor<MultipleUartUsageDetectedEvent>(Timeout);

        var gone = (await RemoveCommunication(master)).OfType<CommunicationComponentRemovedEvent>().Select(e => e.ComponentUId).ToList();
        Assert.Equal([.. meters.Order(), master], [.. gone.Take(2).Order(), .. gone.Skip(2)]);
        var removed = await RemoveCommunication(slave);
        Assert.Equal(children.Order(), removed.OfType<CommunicationInterfaceRemovedEvent>().Select(e => e.ComponentUId).Order());
        Assert.Equal(first, Assert.Single(removed.OfType<MultipleUartUsageFixedEvent>()).ComponentUId);
        Assert.Equal(slave, Assert.IsType<CommunicationComponentRemovedEvent>(removed.Last(e => e is not ProjectSavedEvent)).ComponentUId);
        Assert.Equal(["First", "Slave1"], (await Reopen()).OfType<ComponentOpeningStartedEvent>().Select(e => e.Name).Order());
    }

    [Fact]
    public async Task A_removal_the_project_can_not_make_fails_and_changes_nothing()
    {
        await Create();
        await Add("program", "Main", _pous);
        var fast = await Add("cyclic_task", "Fast", _taskManager);
        await Save();
        var saved = File.ReadAllText(_file);
        var from = _host.Events.Received.Count;

        // The plug-in holds the task and removes it; the project holds no POU under its UId.
        Assert.True((await RemovePou(fast))?.IsFailure);

        await Save();
        Assert.Equal(saved, File.ReadAllText(_file));
        Assert.DoesNotContain(_host.Events.Received.Skip(from), e => e is ComponentRemovedEvent);
    }

    [Fact]
    public async Task Removals_the_plug_in_or_the_configurator_refuse_fail_and_change_nothing()
    {
        await Create();
        var main = await Add("program", "Main", _pous);
        var sensor = await AddDevice("Sensor");
        await Save();
        var saved = File.ReadAllText(_file);
        var from = _host.Events.Received.Count;

        _host.Plugins.RefuseNext("RemoveComponentCommand");
        Assert.True((await RemovePou(main))?.IsFailure);
        _host.Configurator.RefuseNext("RemoveDeviceCommand");
        Assert.True((await RemoveDevice(sensor))?.IsFailure);

        await Save();
        Assert.Equal(saved, File.ReadAllText(_file));
        Assert.DoesNotContain(_host.Events.Received.Skip(from), e => e is ComponentRemovedEvent);
        Assert.True(File.Exists(Path.Combine(Folder, "POUs", "Main.prg")));
        Assert.True(File.Exists(Path.Combine(Folder, "Devices", "Sensor.cdev")));
    }

    private async Task Create()
    {
        await _host.Broker.Send(new LoadTargetsCommand());
        await _host.Events.WaitFor<TargetsLoadedEvent>(Timeout);
        Assert.False((await _host.Ask<CreateNewProjectResult>(h =>
            new CreateNewProjectCommand(h, Guid.NewGuid(), "basic_controller", _file, "standard", "tests", IdeVersion)))?.IsFailure);
        _device = (await _host.Events.WaitFor<DeviceAddedEvent>(Timeout)).DeviceUId;
        _pous = (await _host.Events.WaitFor<PouAddedEvent>(Timeout)).ComponentUId;
        _taskManager = (await _host.Events.WaitFor<TaskManagerAddedEvent>(Timeout)).UniqueId;
        _communications = _host.Events.Received.OfType<ComponentAddedEvent>().Select(e => e.Component).OfType<CommunicationsComponent>().Single().UniqueId;
    }

    /// <summary>Adds the component, which must succeed, and gives its UId once the project was saved with it.</summary>
    private async Task<Guid> Add(string kind, string name, Guid parent)
    {
        var uid = Guid.NewGuid();
        var from = _host.Events.Received.Count;
        Assert.False((await _host.Ask<AddNewComponentResult>(h => new AddNewComponentCommand(h, uid, _device, kind, name, parent)))?.IsFailure, $"{kind} {name}");
        await _host.Events.WaitFor<ProjectSavedEvent>(Timeout, from);
        return uid;
    }

    /// <summary>The configurator asks for a device; gives its UId once the project was saved with it.</summary>
    private async Task<Guid> AddDevice(string name)
    {
        var from = _host.Events.Received.Count;
        await _host.Configurator.PublishAddDeviceRequestCreated(name);
        var added = await _host.Events.WaitFor<ConfiguratorDeviceAddedEvent>(Timeout, from);
        await _host.Events.WaitFor<ProjectSavedEvent>(Timeout, from);
        return added.ComponentUId;
    }

    /// <summary>The URN the component was announced with (PouComponentAddedEvent, ComponentAddedEvent, ConfiguratorDeviceAddedEvent).</summary>
    private Urn UrnOf(Guid uid) =>
        _host.Events.Received.Select(e => e is ComponentAddedEvent added ? (object)added.Component : e)
            .Where(o => o.GetType().GetProperty("ComponentUId")?.GetValue(o) as Guid? == uid || o.GetType().GetProperty("UniqueId")?.GetValue(o) as Guid? == uid)
            .Select(o => o.GetType().GetProperty("PluginUrn")?.GetValue(o)).OfType<Urn>().First();

    private Task<RemoveComponentResult?> RemovePou(Guid uid) =>
        _host.Ask<RemoveComponentResult>(h => new RemovePouComponentCommand(h, uid, _device, UrnOf(uid)));

    private Task<RemoveComponentResult?> RemoveDevice(Guid uid) =>
        _host.Ask<RemoveComponentResult>(h => new RemoveConfiguratorDeviceCommand(h, uid, UrnOf(uid)));

    /// <summary>Removes the component, which must succeed; gives the events up to the save that followed.</summary>
    private async Task<List<Event>> RemoveCommunication(Guid uid)
    {
        var from = _host.Events.Received.Count;
        Assert.False((await _host.Ask<RemoveComponentResult>(h => new RemoveCommunicationComponentCommand(h, uid, UrnOf(uid), _device)))?.IsFailure);
        await _host.Events.WaitFor<ProjectSavedEvent>(Timeout, from);
        return [.. _host.Events.Received.Skip(from)];
    }

    private async Task Save() => Assert.False((await _host.Ask<SaveProjectResult>(h => new SaveProjectCommand(h)))?.IsFailure);

    /// <summary>Resets and opens the project; gives the events of the open.</summary>
    private async Task<List<Event>> Reopen()
    {
        Assert.False((await _host.Ask<ResetResult>(h => new ResetCommand(h)))?.IsFailure);
        var from = _host.Events.Received.Count;
        Assert.False((await _host.Ask<OpenProjectFromFileResult>(h => new OpenProjectFromFileCommand(h, _file, IdeVersion)))?.IsFailure);
        var created = await _host.Events.WaitFor<ProjectCreatedEvent>(Timeout, from);
        await _host.Events.WaitFor<ProjectSavedEvent>(Timeout, _host.Events.Received.ToList().IndexOf(created));
        return [.. _host.Events.Received.Skip(from)];
    }
}
