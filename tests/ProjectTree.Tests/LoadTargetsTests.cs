/*
 * Loading the targets, driven through CompositionRoot on the broker: the target archive that ships
 * with the module is read and announced in TargetsLoadedEvent; with no Targets folder anywhere the
 * module answers nothing and reports no error.
 */
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;

namespace ProjectTree.Tests;

public sealed class LoadTargetsTests
{
    [Fact]
    public async Task Loading_targets_announces_the_shipped_target()
    {
        var project = new TestProject("p");

        var loaded = await project.LoadTargets();

        var target = Assert.Single(loaded.Targets, t => t.UniqueId == "basic_controller");
        Assert.Equal("Basic controller", target.DisplayName);
        Assert.NotEmpty(target.Modifications);
        Assert.Empty(project.Host.Errors.Errors);
    }
}

/// <summary>
/// Moves the output's Targets folder aside and points the user's application data at an empty
/// folder, so this collection runs alone, after the others.
/// </summary>
[CollectionDefinition(nameof(NoTargetsCollection), DisableParallelization = true)]
public sealed class NoTargetsCollection;

[Collection(nameof(NoTargetsCollection))]
public sealed class LoadTargetsWithoutTargetsTests
{
    [Fact]
    public async Task Without_a_targets_folder_loading_answers_nothing_and_reports_no_error()
    {
        var shipped = Path.Combine(AppContext.BaseDirectory, "Targets");
        var moved = shipped + ".moved";
        var userData = Directory.CreateTempSubdirectory("projecttree-appdata-").FullName;
        var configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        if (Directory.Exists(shipped))
            Directory.Move(shipped, moved);
        // The user's application data (PathExtensions.UserAppDataPath) lies under XDG_CONFIG_HOME here.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", userData);
        try
        {
            var host = new ModuleHost();

            await host.Broker.Send(new LoadTargetsCommand());
            await Task.Delay(TimeSpan.FromSeconds(2));

            Assert.DoesNotContain(host.Events.Received, e => e is TargetsLoadedEvent);
            Assert.Empty(host.Errors.Errors);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            if (Directory.Exists(moved))
                Directory.Move(moved, shipped);
            Directory.Delete(userData, recursive: true);
        }
    }
}
