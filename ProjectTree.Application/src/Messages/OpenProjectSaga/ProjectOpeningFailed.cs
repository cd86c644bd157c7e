/*
 * Empty marker message in the open-project saga, reporting that opening failed.
 */
namespace ProjectTree.Application.Messages.OpenProjectSaga;

internal sealed class ProjectOpeningFailed
{
}
