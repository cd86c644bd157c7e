/*
 * Requests that the project be saved, with an optional channel for a SaveProjectResult.
 */
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Application.Messages;

public sealed class SaveProject : Message<CompletionHeader>
{
    /// <summary>
    /// Null when the sender passed no channel, so any reply through it must handle the null case.
    /// </summary>
    internal IMessageChannel<SaveProjectResult>? ReturnChannel { get; }

    public SaveProject(CompletionHeader header, IMessageChannel<SaveProjectResult>? returnChannel = null) : base(header)
    {
        ReturnChannel = returnChannel;
    }
}
