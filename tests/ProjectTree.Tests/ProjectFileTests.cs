/*
 * Creating, opening, saving and resetting a project, driven through CompositionRoot as the example
 * joins it (ModuleHost, with the stand-ins of the IDE's other modules): a new project is written
 * with its components' files and opens again after a reset with the same components, and a newer
 * IDE's project is rejected; saving writes the project file; after a reset there is no project to
 * save.
 */
using System.Xml.Linq;
using ProjectTree.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;

namespace ProjectTree.Tests;

public sealed class ProjectFileTests
{
    private readonly TestProject _project = new("demo");

    [Fact]
    public async Task A_new_project_is_written_and_opens_again_with_its_components()
    {
        var device = await _project.Create();
        Assert.Single(_project.Host.Events.Received.OfType<ProjectSavedEvent>());
        foreach (var (kind, name, parent) in new[] { ("program", "Main", _project.Pous), ("cyclic_task", "Fast", _project.TaskManager),
                     ("modbus_master_tcp", "Master", _project.Communications) })
            await _project.Add(kind, name, parent);
        var folder = _project.Folder;
        Assert.All(new[] { "demo.ptproj", "Fort.toml", "POUs/Main.prg", "Tasks/Fast.task", "Communications/Master.mbtcp" },
            file => Assert.True(File.Exists(Path.Combine(folder, file)), file));
        Assert.Single(Directory.GetFiles(Path.Combine(folder, "Device")));
        Assert.Single(Directory.GetFiles(Path.Combine(folder, "ConnectionSettings")));

        var from = await _project.Reopen();
        var announced = _project.Host.Events.Received.Skip(from).ToList();
        Assert.Equal(device.Name, Assert.Single(announced.OfType<DeviceAddedEvent>()).Name);
        Assert.Single(announced.OfType<PouAddedEvent>());
        Assert.Single(announced.OfType<TaskManagerAddedEvent>());
        Assert.Single(announced.OfType<ComponentAddedEvent>(), e => e.Component is CommunicationsComponent);
        Assert.Equal(["Fast", "Main", "Master"], announced.OfType<ComponentOpeningStartedEvent>().Select(e => e.Name).Order());
        Assert.Equal(3, announced.OfType<ComponentOpenedEvent>().Count());
        Assert.Empty(_project.Host.Errors.Errors);

        // The same file, as a newer IDE saved it, is rejected.
        await _project.Reset();
        var project = XDocument.Load(_project.FileName);
        project.Root!.SetAttributeValue("LastEditedWithIdeVersion", "1.1");
        project.Save(_project.FileName);
        Assert.True((await _project.Host.Ask<OpenProjectFromFileResult>(h => new OpenProjectFromFileCommand(h, _project.FileName, TestProject.IdeVersion)))?.IsRejected);
    }

    [Fact]
    public async Task Saving_writes_the_project_file()
    {
        await _project.Create();
        File.Delete(_project.FileName);
        var from = _project.Host.Events.Received.Count;

        await _project.Save();

        await _project.WaitFor<ProjectSavedEvent>(from);
        var project = XDocument.Load(_project.FileName).Root!;
        Assert.Equal(_project.ProjectUId.ToString(), project.Attribute("UniqueId")?.Value);
        Assert.Equal("basic_controller", project.Element("Device")?.Attribute("TargetUniqueId")?.Value);
    }

    [Fact]
    public async Task After_a_reset_there_is_no_project_to_save()
    {
        await _project.Create();

        await _project.Reset();

        Assert.True((await _project.Host.Ask<SaveProjectResult>(h => new SaveProjectCommand(h)))?.IsFailure);
    }
}
