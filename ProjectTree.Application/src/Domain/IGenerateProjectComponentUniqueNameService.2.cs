/*
 * Declares building a name from a template name and the names already in use.
 */
using System.Collections.Generic;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
    interface IGenerateProjectComponentUniqueNameService
    {
        string GenerateByTemplateName(string templateName, IEnumerable<string> usingNames);
    }
}
