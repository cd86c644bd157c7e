/*
 * Stand-in for the maker's AgentModel library (not available): what every agent kind shares — the
 * mailbox, the handler table and the error and log agents.
 */
using AgentModel.Contract;

namespace AgentModel;

internal sealed class AgentCore
{
    private readonly HandlerTable<Func<object, Task>> _handlers = new();
    private readonly Mailbox _mailbox;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage>? _logAgent;
    private readonly string _name;
    private readonly bool _traceMessages;

    /// <param name="onFault">Receives what a handler or a posted work item throws.</param>
    public AgentCore(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent, string name, bool traceMessages,
        Func<Exception, Task> onFault)
    {
        _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
        _logAgent = logAgent;
        _name = name;
        _traceMessages = traceMessages;
        _mailbox = new Mailbox(onFault);
    }

    public string Name => _name;

    public void Register<TMessage>(Func<TMessage, Task> handler) =>
        _handlers.Register(typeof(TMessage), message => handler((TMessage)message));

    public void Register<TMessage>(Action<TMessage> handler) =>
        _handlers.Register(typeof(TMessage), message =>
        {
            handler((TMessage)message);
            return Task.CompletedTask;
        });

    public Task Post(object message)
    {
        if (message is null)
            return Task.FromException(new ArgumentNullException(nameof(message)));
        _mailbox.Post(() => Dispatch(message));
        return Task.CompletedTask;
    }

    /// <summary>Runs <paramref name="work"/> in the mailbox, in turn with the messages.</summary>
    public void PostWork(Func<Task> work) => _mailbox.Post(work);

    public Task ReportError(Exception exception) => _errorHandler.Send(exception);

    public Task Log(string text, object? data = null) =>
        _logAgent?.Send(new LogMessage(text, data)) ?? Task.CompletedTask;

    private async Task Dispatch(object message)
    {
        var handler = _handlers.Find(message.GetType());
        if (handler is null)
        {
            await ReportError(new InvalidOperationException(
                $"{_name} has no handler for {message.GetType().FullName}; the message was dropped.")).ConfigureAwait(false);
            return;
        }

        if (_traceMessages)
            await Log($"{_name} handles {message.GetType().Name}", message).ConfigureAwait(false);
        await handler(message).ConfigureAwait(false);
    }
}
