/*
 * Requests a project build and carries nothing beyond the completion header.
 */
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public class BuildProject : Message<CompletionHeader>
{
    public BuildProject(CompletionHeader header) : base(header) {}
}
