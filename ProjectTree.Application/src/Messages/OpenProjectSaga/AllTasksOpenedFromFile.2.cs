/*
 * Empty marker message in the open-project saga, signalling that all tasks were opened from file.
 */
namespace ProjectTree.Application.Messages.OpenProjectSaga;

internal sealed class AllTasksOpenedFromFile
{
}
