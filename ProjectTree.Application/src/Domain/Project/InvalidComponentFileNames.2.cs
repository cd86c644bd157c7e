/*
 * Holds a component's file names when some are invalid, keeping the invalid ones apart while still
 * passing every name to the base.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

public class InvalidComponentFileNames : ComponentFileNames
{
    internal FList<SingleFileName> InvalidNames { get; }

    /// <summary>
    /// The base receives valid and invalid names merged into one list.
    /// </summary>
    private InvalidComponentFileNames(FList<SingleFileName> validFileNames, FList<SingleFileName> invalidFileNames, 
        string componentName) 
        : base(new FileNames(validFileNames.AddRangeFirst(invalidFileNames)), componentName)
    {
        InvalidNames = invalidFileNames;
    }

    internal static InvalidComponentFileNames From(FList<SingleFileName> validFileNames, 
        FList<SingleFileName> invalidFileNames)
    {
        // If all valid names share one stem, for example a.st and a.xml give just a, that stem
        // becomes the name; zero or several stems fall back to the InvalidFileName resource.
        var fileNamesWithoutExtension = validFileNames.Select(item => item.FileNameWithoutExtension).Distinct().ToArray();
        var componentName = fileNamesWithoutExtension.Length == 1 
            ? fileNamesWithoutExtension[0]
            : Properties.Resources.InvalidFileName;
        
        return new InvalidComponentFileNames(validFileNames, invalidFileNames, componentName);
    }
}
