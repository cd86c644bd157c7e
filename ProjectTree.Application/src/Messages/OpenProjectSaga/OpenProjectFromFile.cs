/*
 * Requests opening a project from the given file name, with the completion header; the name is not
 * checked.
 */
using System.Collections.Immutable;
using AgentModel.Messages;

namespace ProjectTree.Application.Messages.OpenProjectSaga;

public class OpenProjectFromFile : Message<CompletionHeader>
{
    public OpenProjectFromFile(CompletionHeader header, string fileName) : base(header)
    {
        FileName = fileName;
    }
    public string FileName { get; }
}
