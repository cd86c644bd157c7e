/*
 * Declares generating a component name that is not yet in use.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.Domain;

interface IGenerateProjectComponentUniqueNameService
{
    /// <summary>
    /// The result can be a failure instead of a name.
    /// </summary>
    Result<string> GenerateByTemplateName(string templateName, IEnumerable<string> usingNames, int startingIndex);
}
