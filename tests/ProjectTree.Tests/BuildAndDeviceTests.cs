/*
 * Jobs 17, 18 and 19, driven through CompositionRoot as the example joins it (ModuleHost, with the
 * stand-ins of the IDE's other modules) on a new project with a program linked to a task: a build
 * builds the project's components for its target and its folder goes away afterwards; writing to
 * the device stores the built files there, and a build with a compile error writes nothing; online
 * mode goes online with the revision written to the device and shows why not otherwise. What the
 * builder, the online-mode module and the shell are sent is read from the stand-ins' log.
 */
using System.Text.RegularExpressions;
using ProjectTree.Application.Properties;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;

namespace ProjectTree.Tests;

public sealed class BuildAndDeviceTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    private readonly StringWriter _log = new();
    private readonly ModuleHost _host;
    private readonly string _file = Path.Combine(Directory.CreateTempSubdirectory("projecttree-").FullName, "line", "line.ptproj");
    private readonly Guid _projectUId = Guid.NewGuid();

    public BuildAndDeviceTests() => _host = new ModuleHost(log: _log);

    /// <summary>The stand-ins write under a lock on the log.</summary>
    private string Log
    {
        get
        {
            lock (_log)
                return _log.ToString();
        }
    }

    [Fact]
    public async Task A_build_builds_the_projects_components_for_its_target_and_its_folder_goes_away()
    {
        await CreateWithLinkedProgram();
        var from = _host.Events.Received.Count;

        await _host.Broker.Send(new BuildProjectCommand());

        await _host.Events.WaitFor<ProjectBuildingCompletedEvent>(Timeout, from);
        // The builder logged its answer before it gave it: the device, the program and the task, built.
        var built = Regex.Match(Log, @"\[builder\] build (.+) \(3 component\(s\), revision \w+\) for basic_controller 1\.0\.0: application\.bin, configuration\.bin in (.+)");
        Assert.True(built.Success, Log);
        Assert.Equal(_file, built.Groups[1].Value);
        Assert.True(SpinWait.SpinUntil(() => !Directory.Exists(built.Groups[2].Value), Timeout), "the build folder stays");
    }

    [Fact]
    public async Task Writing_to_the_device_stores_the_built_files_there()
    {
        var main = await CreateWithLinkedProgram();

        await Write();

        Shown($"[shell] message view: {Resources.ProjectSuccesfullyWrittenToDevice}");
        var device = _host.DeviceLink.DeviceFolder;
        Assert.Equal(["application.bin", "configuration.bin"], Directory.GetFiles(device).Select(Path.GetFileName).Order());
        var application = File.ReadAllLines(Path.Combine(device, "application.bin"));
        Assert.Contains($"project={_projectUId}", application);
        Assert.Contains(application, line => line.StartsWith($"component={main} program "));
        Assert.Contains("  link=1 Main", application);
    }

    [Fact]
    public async Task A_build_with_a_compile_error_writes_nothing_to_the_device()
    {
        var main = await CreateWithLinkedProgram();
        await _host.Plugins.PublishComponentErrorDetected(main);

        await Write();

        Shown($"[shell] message view (Error): {Resources.CannotWriteToDeviceDueCompilationError}");
        Assert.Empty(Directory.GetFiles(_host.DeviceLink.DeviceFolder));
    }

    [Fact]
    public async Task Online_mode_goes_online_with_the_revision_on_the_device_and_shows_why_not_otherwise()
    {
        var main = await CreateWithLinkedProgram();

        await _host.Broker.Send(new EnableOnlineModeCommand());
        Shown("[shell] notification \"Online mode\": The device holds no project.");

        await Write();
        var revision = File.ReadLines(Path.Combine(_host.DeviceLink.DeviceFolder, "application.bin")).Single(line => line.StartsWith("revision="))[9..];
        await _host.Broker.Send(new EnableOnlineModeCommand());
        Shown($"[online mode] go online with project {_projectUId} at revision {revision}: online");

        // A change saved in the program gives the project a new revision.
        await _host.Plugins.PublishComponentErrorDetected(main);
        await _host.Broker.Send(new EnableOnlineModeCommand());
        Shown($"[shell] message view (Warning) \"Online mode\": The device runs revision {revision} of the project; write the project to the device first.");
    }

    /// <summary>A new project with the program Main linked to the cyclic task Fast; gives Main's UId.</summary>
    private async Task<Guid> CreateWithLinkedProgram()
    {
        await _host.Broker.Send(new LoadTargetsCommand());
        await _host.Events.WaitFor<TargetsLoadedEvent>(Timeout);
        Assert.False((await _host.Ask<CreateNewProjectResult>(h =>
            new CreateNewProjectCommand(h, _projectUId, "basic_controller", _file, "standard", "tests", new Version(1, 0))))?.IsFailure);
        var device = (await _host.Events.WaitFor<DeviceAddedEvent>(Timeout)).DeviceUId;
        var pous = (await _host.Events.WaitFor<PouAddedEvent>(Timeout)).ComponentUId;
        var taskManager = (await _host.Events.WaitFor<TaskManagerAddedEvent>(Timeout)).UniqueId;
        var (main, task) = (Guid.NewGuid(), Guid.NewGuid());
        foreach (var (uid, kind, name, parent) in new[] { (main, "program", "Main", pous), (task, "cyclic_task", "Fast", taskManager) })
            Assert.False((await _host.Ask<AddNewComponentResult>(h => new AddNewComponentCommand(h, uid, device, kind, name, parent)))?.IsFailure);
        Assert.False((await _host.Ask<AddProgramLinksToTaskResult>(h => new AddProgramLinksToTaskCommand(h, task, [1], ["Main"])))?.IsFailure);
        return main;
    }

    private async Task Write()
    {
        var from = _host.Events.Received.Count;
        await _host.Broker.Send(new WriteProjectToDeviceCommand());
        await _host.Events.WaitFor<ProjectToDeviceWritingCompletedEvent>(Timeout, from);
    }

    /// <summary>Waits until a stand-in logged <paramref name="line"/>.</summary>
    private void Shown(string line) =>
        Assert.True(SpinWait.SpinUntil(() => Log.Contains(line + _log.NewLine), Timeout), $"not logged: {line}\n{Log}");
}
