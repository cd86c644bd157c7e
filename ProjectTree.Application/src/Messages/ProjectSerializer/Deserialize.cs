/*
 * Asks for a project file to be deserialized, carrying the file name and the agent that sent the
 * request.
 */
using AgentModel;
using AgentModel.Contract;

namespace ProjectTree.Application.Messages.ProjectSerializer;

internal sealed class Deserialize
{
    internal Deserialize(string fileName, IAgent sender)
    {
        Sender = sender;
        FileName = fileName;
    }

    internal string FileName { get; }
    internal IAgent Sender { get; }
}
