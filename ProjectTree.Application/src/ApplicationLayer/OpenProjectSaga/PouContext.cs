/*
 * Immutable value tying one POU's component list to its device and POU identifiers and a
 * completion callback.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

internal readonly struct PouContext
{
    public PouContext(
        FList<PouComponentContext> pouComponents,
        Func<Task> completion,
        Guid deviceUId,
        Guid pouUId)
    {
        PouComponents = pouComponents;
        Completion = completion;
        DeviceUId = deviceUId;
        PouUId = pouUId;
    }

    public FList<PouComponentContext> PouComponents { get; }

    /// <summary>
    /// Calling this delegate starts the completion work and returns its task to await.
    /// </summary>
    public Func<Task> Completion { get; }

    public Guid DeviceUId { get; }

    internal Guid PouUId { get; }
}
