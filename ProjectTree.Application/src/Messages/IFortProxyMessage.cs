/*
 * Marker for the messages the FortProxy agent handles (Initialize, UpdateSourceDirectories).
 */
namespace ProjectTree.Application.Messages;

public interface IFortProxyMessage
{
}
