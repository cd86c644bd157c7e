using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public class WriteToDevice : Message<CompletionHeader>
{
    public WriteToDevice(CompletionHeader header) : base(header)
    {
    }
}
