/*
 * Returns a name that is not in usingNames: the template itself, or the template plus an
 * underscore and the lowest free number. Bad input and exhaustion are returned as Result failures
 * rather than thrown.
 */
using FunctionalProgramming;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectTree.Application.Domain;

internal class GenerateProjectComponentUniqueNameService : IGenerateProjectComponentUniqueNameService
{
    private readonly int _maxCount;

    public GenerateProjectComponentUniqueNameService(int maxCount = int.MaxValue)
    {
        _maxCount = maxCount;
    }


    public Result<string> GenerateByTemplateName(string templateName, IEnumerable<string> usingNames, int startingIndex)
    {
        if (string.IsNullOrEmpty(templateName))
        {
            return new ArgumentException(null, nameof(templateName));
        }

        var usingNameArray = usingNames.ToArray();

        // With index 0 the bare template is tried first, and numbering falls back to 1. Example:
        // template "Task" with "Task" and "Task_1" taken gives "Task_2".
        if (startingIndex == 0)
        {
            if (!usingNameArray.Contains(templateName))
            {
                return templateName;
            }

            startingIndex = 1;
        }

        // Shrinks the range so that its last value stays at or below int.MaxValue; otherwise
        // Enumerable.Range would throw for a high start.
        var count = startingIndex > 1 ? Math.Min(_maxCount, int.MaxValue - startingIndex + 1) : _maxCount;

        var firstAvailableSuffix = Enumerable.Range(startingIndex, count)
            .FirstOrDefault(item => !usingNameArray.Contains($"{templateName}_{item}"));

        // FirstOrDefault returns 0 when every suffix in the range is taken, and that 0 is treated
        // as running out of names.
        if (firstAvailableSuffix == 0)
        {
            return new InvalidOperationException();
        }

        return $"{templateName}_{firstAvailableSuffix}";
    }
}
