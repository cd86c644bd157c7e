/*
 * Stand-in for the IDE host's language-server proxy (the agent that passes messages on to the
 * language server of the controller languages). No language server runs here: each message it is
 * given is written to the host's log, so what a module sends it stays visible.
 */
using AgentModel.Contract;
using LanguageServerProxy.Messages;

namespace Host;

public sealed class LanguageServerProxyAgent : IAgent<ILanguageServerMessage>
{
    private readonly IAgent<LogMessage> _log;

    public LanguageServerProxyAgent(IAgent<LogMessage> log)
    {
        _log = log ?? throw new ArgumentNullException(nameof(log));
    }

    public Task Send(ILanguageServerMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);
        return _log.Send(new LogMessage("Message for the language server (none runs here)", message));
    }
}
