/*
 * Stand-in for the maker's AgentModel library (not available): the queue behind every agent, bus
 * end point and reply channel. Work posted to it runs on the thread pool, one item at a time and in
 * the order it was posted; posting never runs the work on the caller's thread, so a handler may post
 * to its own mailbox (ContinueSaga from inside a step) without re-entering it.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace AgentModel;

internal sealed class Mailbox
{
    private readonly ConcurrentQueue<Func<Task>> _queue = new();
    private readonly Func<Exception, Task> _onError;
    private int _running;

    /// <param name="onError">Receives what a work item throws; the next item runs all the same.</param>
    public Mailbox(Func<Exception, Task> onError)
    {
        _onError = onError;
    }

    public void Post(Func<Task> work)
    {
        _queue.Enqueue(work);
        if (Interlocked.CompareExchange(ref _running, 1, 0) == 0)
            _ = Task.Run(RunAsync);
    }

    private async Task RunAsync()
    {
        while (true)
        {
            while (_queue.TryDequeue(out var work))
            {
                try
                {
                    await work().ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    await ReportAsync(exception).ConfigureAwait(false);
                }
            }

            Volatile.Write(ref _running, 0);
            // A Post that came after the queue looked empty but before the flag was cleared found
            // the flag set and started nothing, so this loop takes its item.
            if (_queue.IsEmpty || Interlocked.CompareExchange(ref _running, 1, 0) != 0)
                return;
        }
    }

    private async Task ReportAsync(Exception exception)
    {
        try
        {
            await _onError(exception).ConfigureAwait(false);
        }
        catch (Exception reportFailure)
        {
            // The error sink itself failed: nothing is left to hand the error to.
            Trace.TraceError($"{exception}{Environment.NewLine}Reporting it failed: {reportFailure}");
        }
    }
}
