/*
 * Jobs 9–12 (rename, sync component name, change file name by component name, roll back component
 * changes), driven through CompositionRoot as the example joins it (ModuleHost, with the stand-ins
 * of the IDE's other modules): a program renamed through its plug-in and a configurator device
 * renamed through the extensions bridge keep their new names and files after a reopen; a rename
 * to a name another component has fails and leaves the project as it was; a synced name reaches
 * the project while the file keeps its name; the file is named after the component; a roll back
 * brings the plug-in's saved name into the project.
 */
using MessageBus;
using ProjectTree.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;
using UniformResourceName;

namespace ProjectTree.Tests;

public sealed class RenameTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    private static readonly Version IdeVersion = new(1, 0);
    private static readonly Urn ProgramEditor = Urn.FromNss("program_editor.plugin");

    private readonly ModuleHost _host = new();
    private readonly string _file = Path.Combine(Directory.CreateTempSubdirectory("projecttree-").FullName, "p", "p.ptproj");
    private Guid _device, _pous, _taskManager;

    private string Folder => Path.GetDirectoryName(_file)!;

    [Fact]
    public async Task A_program_renamed_through_its_plug_in_keeps_the_new_name_and_file()
    {
        await Create();
        var main = await Add("program", "Main", _pous);
        var fast = await Add("cyclic_task", "Fast", _taskManager);
        Assert.False((await _host.Ask<AddProgramLinksToTaskResult>(h => new AddProgramLinksToTaskCommand(h, fast, [1], ["Main"])))?.IsFailure);
        var from = _host.Events.Received.Count;

        Assert.False((await _host.Ask<RenameComponentResult>(h => new RenameComponentCommand(h, main, "Pump", ProgramEditor)))?.IsFailure);

        Assert.Equal("Pump", (await _host.Events.WaitFor<ComponentInstanceNameChangedEvent>(Timeout, from)).InstanceName);
        var renamed = Assert.IsType<ProgramComponent>((await _host.Events.WaitFor<ComponentNameChangedEvent>(Timeout, from)).Component);
        Assert.Equal(Path.Combine(Folder, "POUs", "Pump.prg"), Assert.Single(renamed.FileNames));
        // The task links "Main", so the renamed program is linked to none.
        Assert.False((await _host.Events.WaitFor<ProgramStateChangedEvent>(Timeout, from)).IsActive);
        await SavedAfter<ComponentNameChangedEvent>();
        Assert.True(File.Exists(Path.Combine(Folder, "POUs", "Pump.prg")));
        Assert.Contains("Pump", (await Reopen()).OfType<ComponentOpeningStartedEvent>().Select(e => e.Name));
    }

    [Fact]
    public async Task A_configurator_device_renamed_through_the_extension_keeps_the_new_name_and_file()
    {
        await Create();
        var sensor = await AddDevice("Sensor");
        var from = _host.Events.Received.Count;

        Assert.False((await _host.Ask<RenameComponentResult>(h => new RenameComponentCommand(h, sensor.ComponentUId, "Probe", sensor.PluginUrn)))?.IsFailure);

        Assert.Equal("Probe", (await _host.Events.WaitFor<ComponentInstanceNameChangedEvent>(Timeout, from)).InstanceName);
        Assert.Equal("Probe", (await _host.Events.WaitFor<ComponentNameChangedEvent>(Timeout, from)).NewName);
        Assert.True(File.Exists(Path.Combine(Folder, "Devices", "Probe.cdev")));
        Assert.Equal(["Probe"], (await Reopen()).OfType<ConfiguratorDeviceAddedEvent>().Select(e => e.InstanceName));
    }

    [Fact]
    public async Task A_rename_to_a_name_another_component_has_fails_and_leaves_the_project_as_it_was()
    {
        await Create();
        await Add("program", "Main", _pous);
        var fast = await Add("cyclic_task", "Fast", _taskManager);
        await Save();
        var saved = File.ReadAllText(_file);
        var from = _host.Events.Received.Count;

        Assert.True((await _host.Ask<RenameComponentResult>(h => new RenameComponentCommand(h, fast, "Main", Urn.FromNss("cyclic_task_editor.plugin"))))?.IsFailure);

        await Save();
        Assert.Equal(saved, File.ReadAllText(_file));
        Assert.DoesNotContain(_host.Events.Received.Skip(from), e => e is ComponentInstanceNameChangedEvent or ComponentNameChangedEvent);
    }

    [Fact]
    public async Task A_synced_name_reaches_the_project_and_the_file_keeps_its_name()
    {
        await Create();
        var main = await Add("program", "Main", _pous);
        var from = _host.Events.Received.Count;

        Assert.False((await _host.Ask<SyncComponentNameResult>(h => new SyncComponentNameCommand(h, main, "Pump", ProgramEditor)))?.IsFailure);

        var changed = await _host.Events.WaitFor<ComponentInstanceNameChangedEvent>(Timeout, from);
        Assert.Equal((main, "Pump"), (changed.ComponentUId, changed.InstanceName));
        Assert.Contains("name=Pump", File.ReadAllLines(Path.Combine(Folder, "POUs", "Main.prg")));
    }

    [Fact]
    public async Task The_file_is_named_after_the_component_and_the_project_saved_with_it()
    {
        await Create();
        var main = await Add("program", "Main", _pous);
        await _host.Plugins.PublishNameMismatchWithFileNameDetected(main, "Motor");
        var from = _host.Events.Received.Count;

        Assert.False((await _host.Ask<ChangeFileNameByComponentNameResult>(h => new ChangeFileNameByComponentNameCommand(h, main, ProgramEditor)))?.IsFailure);

        var renamed = Assert.IsType<ProgramComponent>((await _host.Events.WaitFor<ComponentNameChangedEvent>(Timeout, from)).Component);
        Assert.Equal(("Motor", Path.Combine(Folder, "POUs", "Motor.prg")), (renamed.ComponentName, Assert.Single(renamed.FileNames)));
        Assert.Equal(main, (await _host.Events.WaitFor<NameMismatchWithFileNameFixedEvent>(Timeout, from)).ComponentUId);
        await SavedAfter<NameMismatchWithFileNameFixedEvent>();
        Assert.Contains("POUs/Motor.prg", File.ReadAllText(_file));
    }

    [Fact]
    public async Task A_roll_back_brings_the_saved_name_into_the_project_through_the_plug_in_or_the_extension()
    {
        await Create();
        var main = await Add("program", "Main", _pous);
        var sensor = await AddDevice("Sensor");
        // The user saves the program under another name in its editor; the project still says Main.
        await _host.Plugins.PublishNameMismatchWithFileNameDetected(main, "Motor");
        var from = _host.Events.Received.Count;

        Assert.False((await _host.Ask<RollbackComponentChangesResult>(h => new RollbackComponentChangesCommand(h, main, ProgramEditor)))?.IsFailure);
        Assert.False((await _host.Ask<RollbackComponentChangesResult>(h => new RollbackComponentChangesCommand(h, sensor.ComponentUId, sensor.PluginUrn)))?.IsFailure);

        var changed = await _host.Events.WaitFor<ComponentInstanceNameChangedEvent>(Timeout, from);
        Assert.Equal((main, "Motor"), (changed.ComponentUId, changed.InstanceName));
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
    }

    private async Task<Guid> Add(string kind, string name, Guid parent)
    {
        var uid = Guid.NewGuid();
        Assert.False((await _host.Ask<AddNewComponentResult>(h => new AddNewComponentCommand(h, uid, _device, kind, name, parent)))?.IsFailure);
        return uid;
    }

    /// <summary>The configurator asks for a device; gives the device the module announced.</summary>
    private async Task<ConfiguratorDeviceAddedEvent> AddDevice(string name)
    {
        var from = _host.Events.Received.Count;
        await _host.Configurator.PublishAddDeviceRequestCreated(name);
        return await _host.Events.WaitFor<ConfiguratorDeviceAddedEvent>(Timeout, from);
    }

    /// <summary>Waits for a ProjectSavedEvent after the last <typeparamref name="T"/> recorded.</summary>
    private Task SavedAfter<T>() where T : Event =>
        _host.Events.WaitFor<ProjectSavedEvent>(Timeout, _host.Events.Received.ToList().FindLastIndex(e => e is T));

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
