/*
 * Stand-in for the maker's AgentModel library (not available): the agents the project's services
 * derive from. Each has a mailbox: messages are handled one at a time, in the order they were sent,
 * by the handler registered for the message's type (the most specific registered type wins). What a
 * handler throws goes to the error agent, and the next message is handled all the same.
 */
using AgentModel.Contract;

namespace AgentModel;

/// <summary>An agent that takes any message; <see cref="Self"/> is its address for replies.</summary>
public abstract class BaseAgent : IAgent
{
    private readonly AgentCore _core;

    protected BaseAgent(IAgent<Exception> errorHandler)
        : this(errorHandler, null)
    {
    }

    protected BaseAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent)
    {
        _core = new AgentCore(errorHandler, logAgent, GetType().Name, traceMessages: false, OnFault);
    }

    /// <summary>This agent, as the address other agents send their replies to.</summary>
    protected IAgent Self => this;

    public Task Send(object message) => _core.Post(message);

    protected void RegisterHandler<TMessage>(Func<TMessage, Task> handler) => _core.Register(handler);

    protected void RegisterHandler<TMessage>(Action<TMessage> handler) => _core.Register(handler);

    private protected AgentCore Core => _core;

    /// <summary>Runs <paramref name="work"/> in the mailbox, in turn with the messages.</summary>
    private protected void Post(Func<Task> work) => _core.PostWork(work);

    /// <summary>What a handler threw; an orchestrator also fails its saga here.</summary>
    private protected virtual Task OnFault(Exception exception) => _core.ReportError(exception);
}

/// <summary>An agent that takes the messages of one type.</summary>
public abstract class BaseAgent<TMessage> : IAgent<TMessage>
{
    private readonly AgentCore _core;

    protected BaseAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent)
        : this(errorHandler, logAgent, null, false)
    {
    }

    /// <param name="name">The name the agent's log entries and errors carry; null for its type name.</param>
    /// <param name="traceMessages">Logs every message the agent handles.</param>
    protected BaseAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent, string? name, bool traceMessages)
    {
        _core = new AgentCore(errorHandler, logAgent, name ?? GetType().Name, traceMessages, exception => _core!.ReportError(exception));
    }

    public Task Send(TMessage message) => _core.Post(message!);

    protected void RegisterHandler<T>(Func<T, Task> handler) where T : TMessage => _core.Register(handler);

    protected void RegisterHandler<T>(Action<T> handler) where T : TMessage => _core.Register(handler);
}

/// <summary>An agent that takes the messages of one type and answers some of them on the sender's address.</summary>
public abstract class BaseReplyAgent<TMessage> : IAgent<TMessage>
{
    private readonly AgentCore _core;

    /// <param name="name">The name the agent's log entries and errors carry; null for its type name.</param>
    protected BaseReplyAgent(IAgent<Exception> errorHandler, string? name, IAgent<LogMessage>? logAgent)
    {
        _core = new AgentCore(errorHandler, logAgent, name ?? GetType().Name, traceMessages: false, exception => _core!.ReportError(exception));
    }

    public Task Send(TMessage message) => _core.Post(message!);

    protected void RegisterHandler<T>(Func<T, Task> handler) where T : TMessage => _core.Register(handler);

    protected void RegisterHandler<T>(Action<T> handler) where T : TMessage => _core.Register(handler);
}
