// Contract of the IDE's ProjectBuilding module (the builder of the project for the device), written as a stand-in because the module's own assembly can't be had.
namespace ProjectBuilding.Messages.CommandResults;

/// <summary>
/// The builder's answer to BuildProjectCommand. <see cref="ProjectPath"/> is the folder the build
/// wrote its output to, whatever the outcome.
/// </summary>
public sealed class BuildProjectResult
{
    private readonly bool _isSuccessful;

    private BuildProjectResult(bool isSuccessful, bool isCancelled, string projectPath)
    {
        _isSuccessful = isSuccessful;
        IsCancelled = isCancelled;
        ProjectPath = projectPath;
    }

    public bool IsCancelled { get; }
    public string ProjectPath { get; }

    public bool IsSuccessful() => _isSuccessful;

    public static BuildProjectResult AsSuccess(string projectPath) => new(true, false, projectPath);
    public static BuildProjectResult AsFailure(string projectPath) => new(false, false, projectPath);
    public static BuildProjectResult AsCancelled(string projectPath) => new(false, true, projectPath);
}

/// <summary>The builder's answer to GenerateProjectRevisionCommand: the revision, or a failure when the project does not compile.</summary>
public sealed class GenerateProjectRevisionResult
{
    private readonly string? _revision;

    private GenerateProjectRevisionResult(string? revision) => _revision = revision;

    public static GenerateProjectRevisionResult AsSuccess(string revision) => new(revision);
    public static GenerateProjectRevisionResult AsFailure() => new(null);

    public Task Handle(Func<string, Task> onSuccess, Func<Task> onFailure) =>
        _revision is { } revision ? onSuccess(revision) : onFailure();
}
