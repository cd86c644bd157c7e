/*
 * A single shared instance of this request, created lazily on first access.
 */
namespace ProjectTree.Application.Messages.ProjectRepository;

internal sealed class LoadSingleProject
{
    internal static LoadSingleProject Instance => _lazy.Value;

    /// <summary>
    /// The private constructor leaves Instance as the only way to obtain the message.
    /// </summary>
    private LoadSingleProject() { }

    private static readonly Lazy<LoadSingleProject> _lazy = new(() => new LoadSingleProject());
}
