/*
 * Build, write to device and online mode, driven through CompositionRoot as the example joins it
 * (ModuleHost, with the stand-ins of the IDE's other modules) on a new project with a program
 * linked to a task: a build builds the project's components for its target and its folder goes away
 * afterwards; writing to the device stores the built files there, and a build with a compile error
 * writes nothing; online mode goes online with the revision written to the device and shows why not
 * otherwise. What the builder, the online-mode module and the shell are sent is read from the
 * stand-ins' log.
 */
using System.Text.RegularExpressions;
using ProjectTree.Application.Properties;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;

namespace ProjectTree.Tests;

public sealed class BuildAndDeviceTests
{
    private readonly TestProject _project = new("line");

    [Fact]
    public async Task A_build_builds_the_projects_components_for_its_target_and_its_folder_goes_away()
    {
        await CreateWithLinkedProgram();
        var from = _project.Host.Events.Received.Count;

        await _project.Host.Broker.Send(new BuildProjectCommand());

        await _project.WaitFor<ProjectBuildingCompletedEvent>(from);
        // The builder logged its answer before it gave it: the device, the program and the task, built.
        var log = _project.Log.ToString();
        var built = Regex.Match(log, @"\[builder\] build (.+) \(3 component\(s\), revision \w+\) for basic_controller 1\.0\.0: application\.bin, configuration\.bin in (.+)");
        Assert.True(built.Success, log);
        Assert.Equal(_project.FileName, built.Groups[1].Value);
        Assert.True(SpinWait.SpinUntil(() => !Directory.Exists(built.Groups[2].Value), TestProject.Timeout), "the build folder stays");
    }

    [Fact]
    public async Task Writing_to_the_device_stores_the_built_files_there()
    {
        var main = await CreateWithLinkedProgram();

        await Write();

        await _project.Log.WaitFor($"[shell] message view: {Resources.ProjectSuccesfullyWrittenToDevice}");
        var device = _project.Host.DeviceLink.DeviceFolder;
        Assert.Equal(["application.bin", "configuration.bin"], Directory.GetFiles(device).Select(Path.GetFileName).Order());
        var application = File.ReadAllLines(Path.Combine(device, "application.bin"));
        Assert.Contains($"project={_project.ProjectUId}", application);
        Assert.Contains(application, line => line.StartsWith($"component={main} program "));
        Assert.Contains("  link=1 Main", application);
    }

    [Fact]
    public async Task A_build_with_a_compile_error_writes_nothing_to_the_device()
    {
        var main = await CreateWithLinkedProgram();
        await _project.Host.Plugins.PublishComponentErrorDetected(main);

        await Write();

        await _project.Log.WaitFor($"[shell] message view (Error): {Resources.CannotWriteToDeviceDueCompilationError}");
        Assert.Empty(Directory.GetFiles(_project.Host.DeviceLink.DeviceFolder));
    }

    [Fact]
    public async Task Online_mode_goes_online_with_the_revision_on_the_device_and_shows_why_not_otherwise()
    {
        var main = await CreateWithLinkedProgram();

        await _project.Host.Broker.Send(new EnableOnlineModeCommand());
        await _project.Log.WaitFor("[shell] notification \"Online mode\": The device holds no project.");

        await Write();
        var revision = File.ReadLines(Path.Combine(_project.Host.DeviceLink.DeviceFolder, "application.bin")).Single(line => line.StartsWith("revision="))[9..];
        await _project.Host.Broker.Send(new EnableOnlineModeCommand());
        await _project.Log.WaitFor($"[online mode] go online with project {_project.ProjectUId} at revision {revision}: online");

        // A change saved in the program gives the project a new revision.
        await _project.Host.Plugins.PublishComponentErrorDetected(main);
        await _project.Host.Broker.Send(new EnableOnlineModeCommand());
        await _project.Log.WaitFor($"[shell] message view (Warning) \"Online mode\": The device runs revision {revision} of the project; write the project to the device first.");
    }

    /// <summary>A new project with the program Main linked to the cyclic task Fast; gives Main's UId.</summary>
    private async Task<Guid> CreateWithLinkedProgram()
    {
        await _project.Create();
        var main = await _project.Add("program", "Main", _project.Pous);
        var task = await _project.Add("cyclic_task", "Fast", _project.TaskManager);
        Assert.False((await _project.Link(task, (1, "Main")))?.IsFailure);
        return main;
    }

    private async Task Write()
    {
        var from = _project.Host.Events.Received.Count;
        await _project.Host.Broker.Send(new WriteProjectToDeviceCommand());
        await _project.WaitFor<ProjectToDeviceWritingCompletedEvent>(from);
    }
}
