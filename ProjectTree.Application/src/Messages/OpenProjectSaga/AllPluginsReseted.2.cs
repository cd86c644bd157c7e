/*
 * Empty marker message in the open-project saga, carrying no data.
 */
namespace ProjectTree.Application.Messages.OpenProjectSaga;

internal sealed class AllPluginsReseted
{
}
