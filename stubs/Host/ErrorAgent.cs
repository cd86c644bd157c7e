/*
 * Stand-in for the IDE host's error agent (the service that takes the errors of every module and
 * reports them to the user). It keeps each error in the order it came and hands it on to the
 * report the host gives (e.g. a console writer), if any.
 */
using AgentModel.Contract;

namespace Host;

public sealed class ErrorAgent : IAgent<Exception>
{
    private readonly object _gate = new();
    private readonly List<Exception> _errors = [];
    private readonly Action<Exception>? _report;

    public ErrorAgent(Action<Exception>? report = null)
    {
        _report = report;
    }

    /// <summary>The errors received so far, oldest first.</summary>
    public IReadOnlyList<Exception> Errors
    {
        get
        {
            lock (_gate)
                return _errors.ToArray();
        }
    }

    public Task Send(Exception message)
    {
        ArgumentNullException.ThrowIfNull(message);
        lock (_gate)
        {
            _errors.Add(message);
            _report?.Invoke(message);
        }

        return Task.CompletedTask;
    }
}
