// Contract of the IDE's BrariTix module (the IDE's footer and notifications), written as a stand-in because the module's own assembly can't be had.
using MessageBus;

namespace BrariTix.Messages.Commands;

/// <summary>Adds a line to the footer's output; <see cref="Error"/> marks it as an error.</summary>
public sealed class AddMessageToFooter : Command
{
    public AddMessageToFooter(string text, Exception? error)
    {
        Text = text;
        Error = error;
    }

    public AddMessageToFooter(Exception error)
    {
        Text = error.Message;
        Error = error;
    }

    public string Text { get; }
    public Exception? Error { get; }
}

/// <summary>Shows a notification that goes away by itself.</summary>
public sealed class ShowNotificationCommand : Command
{
    public ShowNotificationCommand(string message, string header)
    {
        Message = message;
        Header = header;
    }

    public string Message { get; }
    public string Header { get; }
}
