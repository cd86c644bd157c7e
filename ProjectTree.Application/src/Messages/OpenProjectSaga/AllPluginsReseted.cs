/*
 * A signal with no data whose type alone carries its meaning in the open-project flow.
 */
namespace ProjectTree.Application.Messages.OpenProjectSaga;

internal sealed class AllPluginsReseted
{
    public AllPluginsReseted() { }
}
