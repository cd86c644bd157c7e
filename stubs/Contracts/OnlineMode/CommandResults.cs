// Contract of the IDE's OnlineMode module (the online view of the running controller), written as a stand-in because the module's own assembly can't be had.
namespace OnlineMode.Messages.CommandResults;

/// <summary>Why online mode could not be enabled; a warning is shown in a message view, an error as a notification.</summary>
public sealed class ErrorData
{
    public ErrorData(string message, string header, bool isWarning)
    {
        Message = message;
        Header = header;
        IsWarning = isWarning;
    }

    public string Message { get; }
    public string Header { get; }
    public bool IsWarning { get; }
}

public sealed class EnableOnlineModeResult
{
    private readonly ErrorData? _error;

    private EnableOnlineModeResult(ErrorData? error) => _error = error;

    public static EnableOnlineModeResult AsSuccess() => new(null);
    public static EnableOnlineModeResult AsFailure(ErrorData error) => new(error);

    public Task Handle(Func<Task> onSuccess, Func<ErrorData, Task> onFailure) =>
        _error is { } error ? onFailure(error) : onSuccess();
}
