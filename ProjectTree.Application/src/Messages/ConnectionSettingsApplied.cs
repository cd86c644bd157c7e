/*
 * Announces connection settings applied to a connection-settings component: login, password, IP
 * address and port as plain strings, plus that component's id.
 */
using AgentModel.Messages;
using System;

namespace ProjectTree.Application.Messages;

public sealed class ConnectionSettingsApplied : Message<CompletionHeader>
{
    public ConnectionSettingsApplied(CompletionHeader header, string login, string password, string ipAddress, string port, Guid connectionSettingsComponentUId) : base(header)
    {
        Login = login;
        Password = password;
        IpAddress = ipAddress;
        // Port is kept as text, so no numeric range check happens when the message is built.
        Port = port;
        ConnectionSettingsComponentUId = connectionSettingsComponentUId;
    }

    public string Login { get; }
    public string Password { get; }
    public string IpAddress { get; }
    public string Port { get; }
    public Guid ConnectionSettingsComponentUId { get; }
}
