/*
 * Adding components and the can-add queries, driven through CompositionRoot as the example joins it
 * (ModuleHost, with the stand-ins of the IDE's other modules): each kind family the shipped target
 * offers is added under its parent, announced, and comes back after save, reset and open; two slave
 * UARTs on one port are reported; the can-add / can-link queries answer from the per-kind limits;
 * an add the plug-ins refuse fails and leaves the project as it was.
 */
using MessageBus;
using Modules;
using ProjectTree.Messages;
using ProjectTree.Messages.Events;
using ProjectTree.Messages.ModbusMaster;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;

namespace ProjectTree.Tests;

public sealed class AddComponentTests
{
    /// <summary>
    /// xUnit builds a new instance of the class for each Fact, so every test gets its own project
    /// and none sees another's components.
    /// </summary>
    private readonly TestProject _project = new("p");

    [Fact]
    public async Task Pous_are_announced_opened_in_their_editor_and_come_back()
    {
        await _project.Create();
        var main = await _project.Add("program", "Main", _project.Pous);
        var sum = await _project.Add("function", "Sum", _project.Pous);
        var counter = await _project.Add("function_block", "Counter", _project.Pous);

        // The first argument 0 starts the search at the first received event, so the announcement
        // is found even though it came before this line ran.
        Assert.Equal(PouType.Program, (await _project.Find<PouComponentAddedEvent>(0, e => e.ComponentUId == main)).PouType);
        Assert.Equal(PouType.Function, (await _project.Find<PouComponentAddedEvent>(0, e => e.ComponentUId == sum)).PouType);
        Assert.Equal(PouType.FunctionBlock, (await _project.Find<PouComponentAddedEvent>(0, e => e.ComponentUId == counter)).PouType);
        // The shell may hold other tabs; the check only requires that the three new POUs are among
        // the open ones.
        Assert.Subset(_project.Host.StandIns.OfType<Shell>().Single().OpenTabs.ToHashSet(), new HashSet<Guid> { main, sum, counter });
        // The names are sorted because the order in which components open after a reopen is not
        // fixed.
        Assert.Equal(["Counter", "Main", "Sum"], (await Reopen()).Select(e => e.Name).Order());
    }

    [Fact]
    public async Task Cyclic_tasks_go_under_the_task_manager_and_come_back()
    {
        await _project.Create();
        var fast = await _project.Add("cyclic_task", "Fast", _project.TaskManager);
        await _project.Add("cyclic_task", "Slow", _project.TaskManager);

        Assert.Equal("Fast", Assert.IsType<TaskComponent>(await _project.Announced(fast)).Name);
        var opened = await Reopen();
        Assert.Equal(["Fast", "Slow"], opened.Select(e => e.Name).Order());
        // Distinct leaves a single parent id only if both tasks came back under the same parent.
        Assert.Single(opened.Select(e => e.ParentComponentUId).Distinct());
    }

    [Fact]
    public async Task Modbus_masters_slaves_and_their_devices_keep_their_places()
    {
        await _project.Create();
        var tcpMaster = await _project.Add("modbus_master_tcp", "TcpMaster", _project.Communications);
        var meter = await _project.Add("modbus_slave_device", "Meter", tcpMaster);
        var rtuMaster = await _project.Add("modbus_master_serial", "RtuMaster", _project.Communications);
        var port = await _project.Add("serial_uart_1", "Port1", rtuMaster);
        var pump = await _project.Add("modbus_serial_slave", "Pump", rtuMaster);
        var slave = await _project.Add("modbus_slave", "Slave", _project.Communications);

        Assert.IsType<TcpMasterComponent>(await _project.Announced(tcpMaster));
        Assert.IsType<SlaveDeviceComponent>(await _project.Announced(meter));
        Assert.IsType<SerialMasterComponent>(await _project.Announced(rtuMaster));
        Assert.IsType<SerialUartComponent>(await _project.Announced(port));
        Assert.IsType<SerialSlaveComponent>(await _project.Announced(pump));
        Assert.IsType<ModbusSlaveComponent>(await _project.Announced(slave));
        // ToDictionary throws on a repeated name, so every reopened component here must also have
        // a distinct name.
        var opened = (await Reopen()).ToDictionary(e => e.Name);
        Assert.Equal(["Meter", "Port1", "Pump", "RtuMaster", "Slave", "TcpMaster"], opened.Keys.Order());
        Assert.Equal(opened["TcpMaster"].ComponentUId, opened["Meter"].ParentComponentUId);
        Assert.Equal(opened["RtuMaster"].ComponentUId, opened["Port1"].ParentComponentUId);
        Assert.Equal(opened["RtuMaster"].ComponentUId, opened["Pump"].ParentComponentUId);
    }

    [Fact]
    public async Task Two_slave_uarts_on_one_port_are_reported()
    {
        await _project.Create();
        var slave = await _project.Add("modbus_slave", "Slave", _project.Communications);
        var server = await _project.Add("tcp_server", "Server", slave);
        var first = await _project.Add("uart_1", "First", slave);
        // The mark sits after the first uart_1, so the check below covers the events received
        // while only one slave used that port.
        var from = _project.Host.Events.Received.Count;
        // The second uart_1 goes under a new slave, Slave2, added inline; two slaves now use the
        // same port.
        var second = await _project.Add("uart_1", "Second", await _project.Add("modbus_slave", "Slave2", _project.Communications));

        Assert.IsType<TcpServerComponent>(await _project.Announced(server));
        Assert.IsType<UartComponent>(await _project.Announced(first));
        Assert.DoesNotContain(_project.Host.Events.Received.Take(from), e => e is MultipleUartUsageDetectedEvent);
        // The event must name exactly the two UARTs; the ids are sorted because their order in the
        // event is not checked.
        Assert.Equal(new[] { first, second }.Order(), (await _project.WaitFor<MultipleUartUsageDetectedEvent>(from)).UartComponentUIds.Order());
        Assert.Equal(["First", "Second", "Server", "Slave", "Slave2"], (await Reopen()).Select(e => e.Name).Order());
    }

    [Fact]
    public async Task The_queries_answer_from_the_limits()
    {
        await _project.Create();
        Assert.IsType<CanAddComponentResponse>(await CanAdd(_project.TaskManager, "cyclic_task"));
        var fast = await _project.Add("cyclic_task", "Fast", _project.TaskManager);
        await _project.Add("cyclic_task", "Slow", _project.TaskManager);

        // After Fast and Slow are added, the third cyclic_task is refused, and its message quotes
        // the count 2.
        Assert.Contains("'2'", Assert.IsType<CanNotAddComponentResponse>(await CanAdd(_project.TaskManager, "cyclic_task")).Message);
        Assert.IsType<CanAddComponentResponse>(await CanAdd(_project.Pous, "program"));
        // Linking 3 programs to Fast is allowed, while linking 4 is refused with '3' in the
        // message, so 3 is the largest count accepted.
        Assert.IsType<CanAddComponentResponse>(await _project.Host.Ask<Message>(h => new CanLinkProgramsToTaskQuery(h, fast, 3)));
        Assert.Contains("'3'", Assert.IsType<CanNotAddComponentResponse>(await _project.Host.Ask<Message>(h => new CanLinkProgramsToTaskQuery(h, fast, 4))).Message);
        Assert.Empty(_project.Host.Errors.Errors);
    }

    [Fact]
    public async Task An_add_the_plug_ins_refuse_fails_and_leaves_the_project_unchanged()
    {
        await _project.Create();
        var slave = await _project.Add("modbus_slave", "Slave", _project.Communications);
        await _project.Announced(slave);
        // This save captures the state that the refused adds below must leave untouched.
        await _project.Save();
        var saved = File.ReadAllText(_project.FileName);
        var from = _project.Host.Events.Received.Count;

        // The plug-ins take requests in order: each add here reaches them after the removal the one before asked for.
        _project.Host.Plugins.RefuseNext("AddChildComponentCommand");
        // Result?.IsFailure is null when there is no result, and Assert.True fails on null, so the
        // request must both answer and fail.
        Assert.True((await _project.AskToAdd("uart_1", "Port", slave)).Result?.IsFailure);
        _project.Host.Plugins.RefuseNext("AddChildComponentCommand");
        Assert.True((await _project.AskToAdd("cyclic_task", "Fast", _project.TaskManager)).Result?.IsFailure);
        // A program goes through CreateComponentCommand instead of AddChildComponentCommand, so
        // that is the command refused here.
        _project.Host.Plugins.RefuseNext("CreateComponentCommand");
        Assert.True((await _project.AskToAdd("program", "Main", _project.Pous)).Result?.IsFailure);

        await _project.Save();
        // The saved text must match the earlier save exactly, so no trace of the three refused
        // adds may reach the project file.
        Assert.Equal(saved, File.ReadAllText(_project.FileName));
        Assert.DoesNotContain(_project.Host.Events.Received.Skip(from), e => e is ComponentAddedEvent or PouComponentAddedEvent);
        var folder = _project.Folder;
        // Besides the project file, no file may be left in the project folder for a refused task
        // or UART.
        Assert.False(File.Exists(Path.Combine(folder, "Tasks", "Fast.task")));
        Assert.False(File.Exists(Path.Combine(folder, "Communications", "Port.uart")));
    }

    /// <summary>
    /// The answer comes back as Message? so a caller can assert either CanAddComponentResponse or
    /// CanNotAddComponentResponse.
    /// </summary>
    private Task<Message?> CanAdd(Guid parent, string kind) => _project.Host.Ask<Message>(h => new CanAddComponentQuery(h, parent, kind));

    /// <summary>Saves, resets and opens the project; gives the components it opened besides the device's.</summary>
    private async Task<List<ComponentOpeningStartedEvent>> Reopen()
    {
        // Without this save, the reopened project would come from the file as it was before the
        // adds.
        await _project.Save();
        // Only events after the mark that _project.Reopen returns are searched, so openings from
        // earlier in the test are not counted.
        return [.. _project.EventsFrom(await _project.Reopen()).OfType<ComponentOpeningStartedEvent>()];
    }
}
