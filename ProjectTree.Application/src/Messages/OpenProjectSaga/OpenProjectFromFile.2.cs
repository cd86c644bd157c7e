/*
 * Requests opening a project from the named file, with a completion header.
 */
using AgentModel.Messages;

namespace ProjectTree.Application.Messages.OpenProjectSaga;

public class OpenProjectFromFile(CompletionHeader header, string fileName) : Message<CompletionHeader>(header)
{
    public string FileName { get; } = fileName;
}
