// Contract of the IDE's DeviceCommunication module (the link to the controller), written as a stand-in because the module's own assembly can't be had.
namespace DeviceCommunication.Messages.CommandResults;

/// <summary>The device link's answer to WriteProjectToDeviceCommand; a cancelled write fails with an OperationCanceledException.</summary>
public sealed class WriteProjectToDeviceResult
{
    private WriteProjectToDeviceResult(Exception? exception) => Exception = exception;

    /// <summary>Null when the write succeeded.</summary>
    public Exception? Exception { get; }

    public bool IsSuccessful() => Exception is null;

    public static WriteProjectToDeviceResult AsSuccess() => new(null);
    public static WriteProjectToDeviceResult AsFailure(Exception exception) => new(exception);
}
