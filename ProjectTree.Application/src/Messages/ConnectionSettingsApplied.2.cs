/*
 * Message reporting the settings applied to one connection settings component: login, password, IP
 * address and port. All are strings kept exactly as passed, without validation.
 */
using System;
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public sealed class ConnectionSettingsApplied : Message<CompletionHeader>
{
    public string Login { get; }
    
    public string Password { get; }
    
    public string IpAddress { get; }
    
    /// <summary>
    /// The port is text here, so no numeric range is enforced.
    /// </summary>
    public string Port { get; }
    
    public Guid ConnectionSettingsComponentUId { get; }

    public ConnectionSettingsApplied(
        CompletionHeader header, 
        string login, 
        string password, 
        string ipAddress, 
        string port,
        Guid connectionSettingsComponentUId) : 
        base(header)
    {
        Login = login;
        Password = password;
        IpAddress = ipAddress;
        Port = port;
        ConnectionSettingsComponentUId = connectionSettingsComponentUId;
    }
}
