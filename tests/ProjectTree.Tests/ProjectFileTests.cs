/*
 * Jobs 2, 3, 4 and 16, driven through CompositionRoot as the example joins it (ModuleHost, with the
 * stand-ins of the IDE's other modules): a new project is written with its components' files and
 * opens again after a reset with the same components, and a newer IDE's project is rejected;
 * saving writes the project file; after a reset there is no project to save.
 */
using System.Xml.Linq;
using ProjectTree.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;

namespace ProjectTree.Tests;

public sealed class ProjectFileTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    private static readonly Version IdeVersion = new(1, 0);

    private readonly ModuleHost _host = new();
    private readonly string _file = Path.Combine(Directory.CreateTempSubdirectory("projecttree-").FullName, "demo", "demo.ptproj");
    private readonly Guid _projectUId = Guid.NewGuid();

    [Fact]
    public async Task A_new_project_is_written_and_opens_again_with_its_components()
    {
        await Create();
        var device = await _host.Events.WaitFor<DeviceAddedEvent>(Timeout);
        var pous = await _host.Events.WaitFor<PouAddedEvent>(Timeout);
        var taskManager = await _host.Events.WaitFor<TaskManagerAddedEvent>(Timeout);
        var communications = _host.Events.Received.OfType<ComponentAddedEvent>().Select(e => e.Component).OfType<CommunicationsComponent>().Single();
        foreach (var (kind, name, parent) in new[] { ("program", "Main", pous.ComponentUId), ("cyclic_task", "Fast", taskManager.UniqueId),
                     ("modbus_master_tcp", "Master", communications.UniqueId) })
            Assert.False((await _host.Ask<AddNewComponentResult>(h => new AddNewComponentCommand(h, Guid.NewGuid(), device.DeviceUId, kind, name, parent)))?.IsFailure);
        var folder = Path.GetDirectoryName(_file)!;
        Assert.All(new[] { "demo.ptproj", "Fort.toml", "POUs/Main.prg", "Tasks/Fast.task", "Communications/Master.mbtcp" },
            file => Assert.True(File.Exists(Path.Combine(folder, file)), file));
        Assert.Single(Directory.GetFiles(Path.Combine(folder, "Device")));
        Assert.Single(Directory.GetFiles(Path.Combine(folder, "ConnectionSettings")));

        Assert.False((await _host.Ask<ResetResult>(h => new ResetCommand(h)))?.IsFailure);
        var from = _host.Events.Received.Count;
        Assert.False((await _host.Ask<OpenProjectFromFileResult>(h => new OpenProjectFromFileCommand(h, _file, IdeVersion)))?.IsFailure);
        // The adds' saves may announce themselves late: the open's own save comes after the project it announces.
        var opened = await _host.Events.WaitFor<ProjectCreatedEvent>(Timeout, from);
        await _host.Events.WaitFor<ProjectSavedEvent>(Timeout, _host.Events.Received.ToList().IndexOf(opened));
        var announced = _host.Events.Received.Skip(from).ToList();
        Assert.Equal(device.Name, Assert.Single(announced.OfType<DeviceAddedEvent>()).Name);
        Assert.Single(announced.OfType<PouAddedEvent>());
        Assert.Single(announced.OfType<TaskManagerAddedEvent>());
        Assert.Single(announced.OfType<ComponentAddedEvent>(), e => e.Component is CommunicationsComponent);
        Assert.Equal(["Fast", "Main", "Master"], announced.OfType<ComponentOpeningStartedEvent>().Select(e => e.Name).Order());
        Assert.Equal(3, announced.OfType<ComponentOpenedEvent>().Count());
        Assert.Empty(_host.Errors.Errors);

        // The same file, as a newer IDE saved it, is rejected.
        Assert.False((await _host.Ask<ResetResult>(h => new ResetCommand(h)))?.IsFailure);
        var project = XDocument.Load(_file);
        project.Root!.SetAttributeValue("LastEditedWithIdeVersion", "1.1");
        project.Save(_file);
        Assert.True((await _host.Ask<OpenProjectFromFileResult>(h => new OpenProjectFromFileCommand(h, _file, IdeVersion)))?.IsRejected);
    }

    [Fact]
    public async Task Saving_writes_the_project_file()
    {
        await Create();
        File.Delete(_file);
        var from = _host.Events.Received.Count;

        Assert.False((await _host.Ask<SaveProjectResult>(h => new SaveProjectCommand(h)))?.IsFailure);

        await _host.Events.WaitFor<ProjectSavedEvent>(Timeout, from);
        var project = XDocument.Load(_file).Root!;
        Assert.Equal(_projectUId.ToString(), project.Attribute("UniqueId")?.Value);
        Assert.Equal("basic_controller", project.Element("Device")?.Attribute("TargetUniqueId")?.Value);
    }

    [Fact]
    public async Task After_a_reset_there_is_no_project_to_save()
    {
        await Create();

        Assert.False((await _host.Ask<ResetResult>(h => new ResetCommand(h)))?.IsFailure);

        Assert.True((await _host.Ask<SaveProjectResult>(h => new SaveProjectCommand(h)))?.IsFailure);
    }

    private async Task Create()
    {
        await _host.Broker.Send(new LoadTargetsCommand());
        await _host.Events.WaitFor<TargetsLoadedEvent>(Timeout);
        var created = await _host.Ask<CreateNewProjectResult>(h =>
            new CreateNewProjectCommand(h, _projectUId, "basic_controller", _file, "standard", "tests", IdeVersion));
        Assert.False(created?.IsFailure);
    }
}
