/*
 * Jobs 5 and 20, driven through CompositionRoot as the example joins it (ModuleHost, with the
 * stand-ins of the IDE's other modules): each kind family the shipped target offers is added under
 * its parent, announced, and comes back after save, reset and open; two slave UARTs on one port are
 * reported; the can-add / can-link queries answer from the per-kind limits; an add the plug-ins
 * refuse fails and leaves the project as it was.
 */
using MessageBus;
using Modules;
using ProjectTree.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;
using ProjectTree.Messages.ModbusMaster;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;

namespace ProjectTree.Tests;

public sealed class AddComponentTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    private static readonly Version IdeVersion = new(1, 0);

    private readonly ModuleHost _host = new();
    private readonly string _file = Path.Combine(Directory.CreateTempSubdirectory("projecttree-").FullName, "p", "p.ptproj");
    private Guid _device, _pous, _taskManager, _communications;

    [Fact]
    public async Task Pous_are_announced_opened_in_their_editor_and_come_back()
    {
        await Create();
        var main = await Add("program", "Main", _pous);
        var sum = await Add("function", "Sum", _pous);
        var counter = await Add("function_block", "Counter", _pous);

        Assert.Equal(PouType.Program, (await Announced<PouComponentAddedEvent>(e => e.ComponentUId == main)).PouType);
        Assert.Equal(PouType.Function, (await Announced<PouComponentAddedEvent>(e => e.ComponentUId == sum)).PouType);
        Assert.Equal(PouType.FunctionBlock, (await Announced<PouComponentAddedEvent>(e => e.ComponentUId == counter)).PouType);
        Assert.Subset(_host.StandIns.OfType<Shell>().Single().OpenTabs.ToHashSet(), new HashSet<Guid> { main, sum, counter });
        Assert.Equal(["Counter", "Main", "Sum"], (await Reopen()).Select(e => e.Name).Order());
    }

    [Fact]
    public async Task Cyclic_tasks_go_under_the_task_manager_and_come_back()
    {
        await Create();
        var fast = await Add("cyclic_task", "Fast", _taskManager);
        await Add("cyclic_task", "Slow", _taskManager);

        Assert.Equal("Fast", Assert.IsType<TaskComponent>(await Announced(fast)).Name);
        var opened = await Reopen();
        Assert.Equal(["Fast", "Slow"], opened.Select(e => e.Name).Order());
        Assert.Single(opened.Select(e => e.ParentComponentUId).Distinct());
    }

    [Fact]
    public async Task Modbus_masters_slaves_and_their_devices_keep_their_places()
    {
        await Create();
        var tcpMaster = await Add("modbus_master_tcp", "TcpMaster", _communications);
        var meter = await Add("modbus_slave_device", "Meter", tcpMaster);
        var rtuMaster = await Add("modbus_master_serial", "RtuMaster", _communications);
        var port = await Add("serial_uart_1", "Port1", rtuMaster);
        var pump = await Add("modbus_serial_slave", "Pump", rtuMaster);
        var slave = await Add("modbus_slave", "Slave", _communications);

        Assert.IsType<TcpMasterComponent>(await Announced(tcpMaster));
        Assert.IsType<SlaveDeviceComponent>(await Announced(meter));
        Assert.IsType<SerialMasterComponent>(await Announced(rtuMaster));
        Assert.IsType<SerialUartComponent>(await Announced(port));
        Assert.IsType<SerialSlaveComponent>(await Announced(pump));
        Assert.IsType<ModbusSlaveComponent>(await Announced(slave));
        var opened = (await Reopen()).ToDictionary(e => e.Name);
        Assert.Equal(["Meter", "Port1", "Pump", "RtuMaster", "Slave", "TcpMaster"], opened.Keys.Order());
        Assert.Equal(opened["TcpMaster"].ComponentUId, opened["Meter"].ParentComponentUId);
        Assert.Equal(opened["RtuMaster"].ComponentUId, opened["Port1"].ParentComponentUId);
        Assert.Equal(opened["RtuMaster"].ComponentUId, opened["Pump"].ParentComponentUId);
    }

    [Fact]
    public async Task Two_slave_uarts_on_one_port_are_reported()
    {
        await Create();
        var slave = await Add("modbus_slave", "Slave", _communications);
        var server = await Add("tcp_server", "Server", slave);
        var first = await Add("uart_1", "First", slave);
        var from = _host.Events.Received.Count;
        var second = await Add("uart_1", "Second", await Add("modbus_slave", "Slave2", _communications));

        Assert.IsType<TcpServerComponent>(await Announced(server));
        Assert.IsType<UartComponent>(await Announced(first));
        Assert.DoesNotContain(_host.Events.Received.Take(from), e => e is MultipleUartUsageDetectedEvent);
        Assert.Equal(new[] { first, second }.Order(), (await _host.Events.WaitFor<MultipleUartUsageDetectedEvent>(Timeout, from)).UartComponentUIds.Order());
        Assert.Equal(["First", "Second", "Server", "Slave", "Slave2"], (await Reopen()).Select(e => e.Name).Order());
    }

    [Fact]
    public async Task The_queries_answer_from_the_limits()
    {
        await Create();
        Assert.IsType<CanAddComponentResponse>(await CanAdd(_taskManager, "cyclic_task"));
        var fast = await Add("cyclic_task", "Fast", _taskManager);
        await Add("cyclic_task", "Slow", _taskManager);

        Assert.Contains("'2'", Assert.IsType<CanNotAddComponentResponse>(await CanAdd(_taskManager, "cyclic_task")).Message);
        Assert.IsType<CanAddComponentResponse>(await CanAdd(_pous, "program"));
        Assert.IsType<CanAddComponentResponse>(await _host.Ask<Message>(h => new CanLinkProgramsToTaskQuery(h, fast, 3)));
        Assert.Contains("'3'", Assert.IsType<CanNotAddComponentResponse>(await _host.Ask<Message>(h => new CanLinkProgramsToTaskQuery(h, fast, 4))).Message);
        Assert.Empty(_host.Errors.Errors);
    }

    [Fact]
    public async Task An_add_the_plug_ins_refuse_fails_and_leaves_the_project_unchanged()
    {
        await Create();
        var slave = await Add("modbus_slave", "Slave", _communications);
        await Announced(slave);
        await Save();
        var saved = File.ReadAllText(_file);
        var from = _host.Events.Received.Count;

        // The plug-ins take requests in order: each add here reaches them after the removal the one before asked for.
        _host.Plugins.RefuseNext("AddChildComponentCommand");
        Assert.True((await Ask("uart_1", "Port", slave)).Result?.IsFailure);
        _host.Plugins.RefuseNext("AddChildComponentCommand");
        Assert.True((await Ask("cyclic_task", "Fast", _taskManager)).Result?.IsFailure);
        _host.Plugins.RefuseNext("CreateComponentCommand");
        Assert.True((await Ask("program", "Main", _pous)).Result?.IsFailure);

        await Save();
        Assert.Equal(saved, File.ReadAllText(_file));
        Assert.DoesNotContain(_host.Events.Received.Skip(from), e => e is ComponentAddedEvent or PouComponentAddedEvent);
        var folder = Path.GetDirectoryName(_file)!;
        Assert.False(File.Exists(Path.Combine(folder, "Tasks", "Fast.task")));
        Assert.False(File.Exists(Path.Combine(folder, "Communications", "Port.uart")));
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

    private async Task<(Guid UId, AddNewComponentResult? Result)> Ask(string kind, string name, Guid parent)
    {
        var uid = Guid.NewGuid();
        return (uid, await _host.Ask<AddNewComponentResult>(h => new AddNewComponentCommand(h, uid, _device, kind, name, parent)));
    }

    /// <summary>Adds the component, which must succeed, and gives its UId.</summary>
    private async Task<Guid> Add(string kind, string name, Guid parent)
    {
        var (uid, result) = await Ask(kind, name, parent);
        Assert.False(result?.IsFailure, $"{kind} {name}");
        return uid;
    }

    /// <summary>The component a ComponentAddedEvent announced under <paramref name="uid"/>; the adds of tasks and communication components answer before they announce.</summary>
    private async Task<ProjectComponent> Announced(Guid uid) => (await Announced<ComponentAddedEvent>(e => e.Component.UniqueId == uid)).Component;

    private async Task<T> Announced<T>(Func<T, bool> match) where T : Event
    {
        for (var from = 0; ; from++)
        {
            var found = await _host.Events.WaitFor<T>(Timeout, from);
            from = _host.Events.Received.ToList().IndexOf(found);
            if (match(found))
                return found;
        }
    }

    private Task<Message?> CanAdd(Guid parent, string kind) => _host.Ask<Message>(h => new CanAddComponentQuery(h, parent, kind));

    private async Task Save() => Assert.False((await _host.Ask<SaveProjectResult>(h => new SaveProjectCommand(h)))?.IsFailure);

    /// <summary>Saves, resets and opens the project; gives the components it opened besides the device's.</summary>
    private async Task<List<ComponentOpeningStartedEvent>> Reopen()
    {
        await Save();
        Assert.False((await _host.Ask<ResetResult>(h => new ResetCommand(h)))?.IsFailure);
        var from = _host.Events.Received.Count;
        Assert.False((await _host.Ask<OpenProjectFromFileResult>(h => new OpenProjectFromFileCommand(h, _file, IdeVersion)))?.IsFailure);
        // A save before may announce itself late: the open's own save comes after the project it announces.
        var created = await _host.Events.WaitFor<ProjectCreatedEvent>(Timeout, from);
        await _host.Events.WaitFor<ProjectSavedEvent>(Timeout, _host.Events.Received.ToList().IndexOf(created));
        return [.. _host.Events.Received.Skip(from).OfType<ComponentOpeningStartedEvent>()];
    }
}
