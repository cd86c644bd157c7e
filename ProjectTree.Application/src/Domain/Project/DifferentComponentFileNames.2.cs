/*
 * Wraps a FileNames value as ComponentFileNames, passing the base constructor the InvalidFileName
 * resource string.
 */
using FunctionalProgramming;
namespace ProjectTree.Application.Domain.Project;

internal sealed class DifferentComponentFileNames : ComponentFileNames
{
    internal DifferentComponentFileNames(FileNames fileNames)
        : base(fileNames, Application.Properties.Resources.InvalidFileName)
    {
    }
}
