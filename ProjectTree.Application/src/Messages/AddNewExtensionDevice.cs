/*
 * Request message with no payload beyond its CompletionHeader, asking to add an extension device.
 */
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public class AddNewExtensionDevice : Message<CompletionHeader>
{
    public AddNewExtensionDevice(CompletionHeader header) : base(header)
    {
    }
}
