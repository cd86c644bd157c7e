/*
 * Public immutable value holding what opening a project needs: the completion header, source file
 * name, IDE version, and the channel for the result.
 */
using AgentModel.Messages;
using MessageBus;

using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

public readonly struct ProjectContext
{
    /// <summary>
    /// A default instance skips this constructor, leaving FileName, AltaIdeVersion and
    /// ReturnChannel null.
    /// </summary>
    public ProjectContext(
        CompletionHeader header,
        string fileName,
        IMessageChannel<OpenProjectFromFileResult> returnChannel,
        Version altaIdeVersion)
    {
        Header = header;
        FileName = fileName;
        AltaIdeVersion = altaIdeVersion;
        ReturnChannel = returnChannel;
    }

    public CompletionHeader Header { get; }

    public string FileName { get; }

    public Version AltaIdeVersion { get; }

    public IMessageChannel<OpenProjectFromFileResult> ReturnChannel { get; }
}
