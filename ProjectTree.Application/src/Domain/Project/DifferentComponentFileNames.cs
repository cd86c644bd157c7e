/*
 * Wraps file names whose base names differ and labels the component with the generic
 * invalid-file-name text.
 */
using ProjectTree.Application.Properties;

namespace ProjectTree.Application.Domain.Project;

internal sealed class DifferentComponentFileNames : ComponentFileNames
{
    internal DifferentComponentFileNames(FileNames fileNames)
        : base(fileNames, Resources.InvalidFileName)
    {
    }
}
