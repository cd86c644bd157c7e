/*
 * Stand-in for the IDE host's log agent (the service that writes the modules' log entries to the
 * IDE's log). It keeps each entry in the order it came and writes it to the writer the host gives,
 * if any.
 */
using AgentModel.Contract;

namespace Host;

public sealed class LogAgent : IAgent<LogMessage>
{
    private readonly object _gate = new();
    private readonly List<LogMessage> _entries = [];
    private readonly TextWriter? _writer;

    public LogAgent(TextWriter? writer = null)
    {
        _writer = writer;
    }

    /// <summary>The entries received so far, oldest first.</summary>
    public IReadOnlyList<LogMessage> Entries
    {
        get
        {
            lock (_gate)
                return _entries.ToArray();
        }
    }

    public Task Send(LogMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);
        lock (_gate)
        {
            _entries.Add(message);
            _writer?.WriteLine(message);
        }

        return Task.CompletedTask;
    }
}
