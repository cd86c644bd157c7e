/*
 * Stand-in for the IDE host's cancellation agent (the service that offers the user a way to cancel
 * a long request, such as a build or a write to the device, while a module watches for it). Here it
 * only keeps whether a request is being watched: StartWatching opens the watch, StopWatching closes
 * it.
 */
using AgentModel.Implementations;

namespace Host;

public sealed class CancellationAgent : ICancellationAgent
{
    private int _watching;

    /// <summary>Whether a request is being watched (started and not yet stopped).</summary>
    public bool IsWatching => Volatile.Read(ref _watching) == 1;

    public Task StartWatching()
    {
        Volatile.Write(ref _watching, 1);
        return Task.CompletedTask;
    }

    public Task StopWatching()
    {
        Volatile.Write(ref _watching, 0);
        return Task.CompletedTask;
    }
}
