/*
 * A signal with no data; its type alone marks a step in opening a project.
 */
namespace ProjectTree.Application.Messages.OpenProjectSaga;

internal sealed class AllCommunicationsOpenedFromFile
{
    public AllCommunicationsOpenedFromFile() { }
}
