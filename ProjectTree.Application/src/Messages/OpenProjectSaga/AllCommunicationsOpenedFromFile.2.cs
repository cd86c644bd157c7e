/*
 * Empty marker message in the open-project saga, signalling that all communications were opened
 * from file.
 */
namespace ProjectTree.Application.Messages.OpenProjectSaga;

internal sealed class AllCommunicationsOpenedFromFile
{
}
