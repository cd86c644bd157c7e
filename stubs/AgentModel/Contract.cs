/*
 * Stand-in for the maker's AgentModel library (not available): the addresses of agents and the log
 * entry the log agent takes.
 */
namespace AgentModel.Contract;

/// <summary>
/// An agent that takes any message; it handles each with the handler registered for its type.
/// </summary>
public interface IAgent
{
    /// <summary>Puts the message in the agent's mailbox; the task completes once it is queued.</summary>
    Task Send(object message);
}

/// <summary>
/// An agent that takes messages of one type (errors, log entries, a service's own messages).
/// </summary>
public interface IAgent<in TMessage>
{
    Task Send(TMessage message);
}

/// <summary>
/// An entry for the log agent: a text and, optionally, the object it is about (a dropped message,
/// an event).
/// </summary>
public sealed class LogMessage
{
    public LogMessage(string text)
        : this(text, null)
    {
    }

    public LogMessage(string text, object? data)
    {
        Text = text;
        Data = data;
    }

    public string Text { get; }

    public object? Data { get; }

    public override string ToString() => Data is null ? Text : $"{Text}: {Data}";
}
