/*
 * Component names (rename, sync component name, change file name by component name, roll back
 * component changes), driven through CompositionRoot as the example joins it (ModuleHost, with the
 * stand-ins of the IDE's other modules): a program renamed through its plug-in and a configurator
 * device renamed through the extensions bridge keep their new names and files after a reopen; a
 * rename to a name another component has fails and leaves the project as it was; a synced name
 * reaches the project while the file keeps its name; the file is named after the component; a roll
 * back brings the plug-in's saved name into the project.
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
    private static readonly Urn ProgramEditor = Urn.FromNss("program_editor.plugin");

    private readonly TestProject _project = new("p");

    [Fact]
    public async Task A_program_renamed_through_its_plug_in_keeps_the_new_name_and_file()
    {
        await _project.Create();
        var main = await _project.Add("program", "Main", _project.Pous);
        var fast = await _project.Add("cyclic_task", "Fast", _project.TaskManager);
        Assert.False((await _project.Link(fast, (1, "Main")))?.IsFailure);
        var from = _project.Host.Events.Received.Count;

        Assert.False((await _project.Host.Ask<RenameComponentResult>(h => new RenameComponentCommand(h, main, "Pump", ProgramEditor)))?.IsFailure);

        Assert.Equal("Pump", (await _project.WaitFor<ComponentInstanceNameChangedEvent>(from)).InstanceName);
        var renamed = Assert.IsType<ProgramComponent>((await _project.WaitFor<ComponentNameChangedEvent>(from)).Component);
        Assert.Equal(Path.Combine(_project.Folder, "POUs", "Pump.prg"), Assert.Single(renamed.FileNames));
        // The task links "Main", so the renamed program is linked to none.
        Assert.False((await _project.WaitFor<ProgramStateChangedEvent>(from)).IsActive);
        await SavedAfter<ComponentNameChangedEvent>();
        Assert.True(File.Exists(Path.Combine(_project.Folder, "POUs", "Pump.prg")));
        Assert.Contains("Pump", _project.EventsFrom(await _project.Reopen()).OfType<ComponentOpeningStartedEvent>().Select(e => e.Name));
    }

    [Fact]
    public async Task A_configurator_device_renamed_through_the_extension_keeps_the_new_name_and_file()
    {
        await _project.Create();
        var sensor = await _project.AddDevice("Sensor");
        var from = _project.Host.Events.Received.Count;

        Assert.False((await _project.Host.Ask<RenameComponentResult>(h => new RenameComponentCommand(h, sensor.ComponentUId, "Probe", sensor.PluginUrn)))?.IsFailure);

        Assert.Equal("Probe", (await _project.WaitFor<ComponentInstanceNameChangedEvent>(from)).InstanceName);
        Assert.Equal("Probe", (await _project.WaitFor<ComponentNameChangedEvent>(from)).NewName);
        Assert.True(File.Exists(Path.Combine(_project.Folder, "Devices", "Probe.cdev")));
        Assert.Equal(["Probe"], _project.EventsFrom(await _project.Reopen()).OfType<ConfiguratorDeviceAddedEvent>().Select(e => e.InstanceName));
    }

    [Fact]
    public async Task A_rename_to_a_name_another_component_has_fails_and_leaves_the_project_as_it_was()
    {
        await _project.Create();
        await _project.Add("program", "Main", _project.Pous);
        var fast = await _project.Add("cyclic_task", "Fast", _project.TaskManager);
        await _project.Save();
        var saved = File.ReadAllText(_project.FileName);
        var from = _project.Host.Events.Received.Count;

        Assert.True((await _project.Host.Ask<RenameComponentResult>(h => new RenameComponentCommand(h, fast, "Main", Urn.FromNss("cyclic_task_editor.plugin"))))?.IsFailure);

        await _project.Save();
        Assert.Equal(saved, File.ReadAllText(_project.FileName));
        Assert.DoesNotContain(_project.Host.Events.Received.Skip(from), e => e is ComponentInstanceNameChangedEvent or ComponentNameChangedEvent);
    }

    [Fact]
    public async Task A_synced_name_reaches_the_project_and_the_file_keeps_its_name()
    {
        await _project.Create();
        var main = await _project.Add("program", "Main", _project.Pous);
        var from = _project.Host.Events.Received.Count;

        Assert.False((await _project.Host.Ask<SyncComponentNameResult>(h => new SyncComponentNameCommand(h, main, "Pump", ProgramEditor)))?.IsFailure);

        var changed = await _project.WaitFor<ComponentInstanceNameChangedEvent>(from);
        Assert.Equal((main, "Pump"), (changed.ComponentUId, changed.InstanceName));
        Assert.Contains("name=Pump", File.ReadAllLines(Path.Combine(_project.Folder, "POUs", "Main.prg")));
    }

    [Fact]
    public async Task The_file_is_named_after_the_component_and_the_project_saved_with_it()
    {
        await _project.Create();
        var main = await _project.Add("program", "Main", _project.Pous);
        await _project.Host.Plugins.PublishNameMismatchWithFileNameDetected(main, "Motor");
        var from = _project.Host.Events.Received.Count;

        Assert.False((await _project.Host.Ask<ChangeFileNameByComponentNameResult>(h => new ChangeFileNameByComponentNameCommand(h, main, ProgramEditor)))?.IsFailure);

        var renamed = Assert.IsType<ProgramComponent>((await _project.WaitFor<ComponentNameChangedEvent>(from)).Component);
        Assert.Equal(("Motor", Path.Combine(_project.Folder, "POUs", "Motor.prg")), (renamed.ComponentName, Assert.Single(renamed.FileNames)));
        Assert.Equal(main, (await _project.WaitFor<NameMismatchWithFileNameFixedEvent>(from)).ComponentUId);
        await SavedAfter<NameMismatchWithFileNameFixedEvent>();
        Assert.Contains("POUs/Motor.prg", File.ReadAllText(_project.FileName));
    }

    [Fact]
    public async Task A_roll_back_brings_the_saved_name_into_the_project_through_the_plug_in_or_the_extension()
    {
        await _project.Create();
        var main = await _project.Add("program", "Main", _project.Pous);
        var sensor = await _project.AddDevice("Sensor");
        // The user saves the program under another name in its editor; the project still says Main.
        await _project.Host.Plugins.PublishNameMismatchWithFileNameDetected(main, "Motor");
        var from = _project.Host.Events.Received.Count;

        Assert.False((await _project.Host.Ask<RollbackComponentChangesResult>(h => new RollbackComponentChangesCommand(h, main, ProgramEditor)))?.IsFailure);
        Assert.False((await _project.Host.Ask<RollbackComponentChangesResult>(h => new RollbackComponentChangesCommand(h, sensor.ComponentUId, sensor.PluginUrn)))?.IsFailure);

        var changed = await _project.WaitFor<ComponentInstanceNameChangedEvent>(from);
        Assert.Equal((main, "Motor"), (changed.ComponentUId, changed.InstanceName));
    }

    /// <summary>Waits for a ProjectSavedEvent after the last <typeparamref name="T"/> recorded.</summary>
    private Task SavedAfter<T>() where T : Event =>
        _project.WaitFor<ProjectSavedEvent>(_project.Host.Events.Received.ToList().FindLastIndex(e => e is T));
}
