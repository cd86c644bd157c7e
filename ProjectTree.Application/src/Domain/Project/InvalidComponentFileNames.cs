/*
 * File names of a component where some entries are invalid. The invalid ones are kept apart, and
 * all of them, invalid first, are stored as the base FileNames.
 */
using System.Linq;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

public class InvalidComponentFileNames : ComponentFileNames
{
    internal FList<SingleFileName> InvalidNames { get; }

    private InvalidComponentFileNames(FList<SingleFileName> validFileNames, FList<SingleFileName> invalidFileNames, string componentName)
        : base(new FileNames(validFileNames.AddRangeFirst(invalidFileNames)), componentName)
    {
        InvalidNames = invalidFileNames;
    }

    internal static InvalidComponentFileNames From(FList<SingleFileName> validFileNames, FList<SingleFileName> invalidFileNames)
    {
        // Valid base names are deduplicated but invalid ones are not. A valid Main plus an invalid
        // Main gives two entries and the generic label, while a valid Main alone gives Main.
        string[] distinctNames = validFileNames
            .Select(item => item.FileNameWithoutExtension)
            .Distinct()
            .AddRangeFirst(
                invalidFileNames.Select(item => item.FileNameWithoutExtension)
            ).ToArray();

        return new InvalidComponentFileNames(
            validFileNames,
            invalidFileNames,
            distinctNames is not [var singleDistinctName] ? Properties.Resources.InvalidFileName : singleDistinctName
        );
    }
}
