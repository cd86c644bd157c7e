// Contract of the IDE's DeviceCommunication module (the link to the controller), written as a stand-in because the module's own assembly can't be had.
using System.Collections.Immutable;
using DeviceCommunication.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;

namespace DeviceCommunication.Messages.Commands;

/// <summary>Asks the device link to write the files <see cref="FileNames"/>, with the contents <see cref="Contents"/>, to the device.</summary>
public sealed class WriteProjectToDeviceCommand : Command
{
    public WriteProjectToDeviceCommand(ReturnAddressHeader<WriteProjectToDeviceResult> header, ImmutableArray<string> fileNames,
        ImmutableArray<ReadOnlyMemory<byte>> contents)
    {
        Header = header;
        FileNames = fileNames;
        Contents = contents;
    }

    public ReturnAddressHeader<WriteProjectToDeviceResult> Header { get; }
    public ImmutableArray<string> FileNames { get; }
    public ImmutableArray<ReadOnlyMemory<byte>> Contents { get; }
}

/// <summary>Asks the device link to start polling the device at <see cref="IpAddress"/>:<see cref="Port"/>.</summary>
public sealed class StartDevicePollingCommand : Command
{
    public StartDevicePollingCommand(string login, string password, string ipAddress, string port, string targetUId,
        string targetVersion, string modificationId)
    {
        Login = login;
        Password = password;
        IpAddress = ipAddress;
        Port = port;
        TargetUId = targetUId;
        TargetVersion = targetVersion;
        ModificationId = modificationId;
    }

    public string Login { get; }
    public string Password { get; }
    public string IpAddress { get; }
    public string Port { get; }
    public string TargetUId { get; }
    public string TargetVersion { get; }
    public string ModificationId { get; }
}
