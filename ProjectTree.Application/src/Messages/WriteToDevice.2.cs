/*
 * Requests writing to the device; it carries only its completion header.
 */
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public class WriteToDevice(CompletionHeader header) : Message<CompletionHeader>(header)
{
}
