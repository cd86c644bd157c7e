/*
 * Request message, holding only a CompletionHeader, asking for device targets to be loaded.
 */
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public class LoadTargets : Message<CompletionHeader>
{
    public LoadTargets(CompletionHeader header) : base(header)
    {
    }
}
