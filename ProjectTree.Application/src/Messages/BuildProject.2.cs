/*
 * Request message that carries only a CompletionHeader and asks for the project to be built.
 */
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public class BuildProject : Message<CompletionHeader>
{
    public BuildProject(CompletionHeader header) : base(header)
    {
    }
}
